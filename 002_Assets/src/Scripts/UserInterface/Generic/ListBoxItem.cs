using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Generic
{
	// A row of a ListBox, made from an item prefab: its labels, an optional image, a background, and the
	// Toggle beside it that selects it. userData holds what the row stands for.
	[RequireComponent(typeof(Toggle))]
	public class ListBoxItem : MonoBehaviour
	{
		// Components
		[SerializeField] public TMP_Text _textLabel = null;
		[SerializeField] private TMP_Text _textSubLabel = null;
		[SerializeField] private TMP_Text _textFacility = null;
		[SerializeField] private Image _image = null;
		[SerializeField] private Image _imageBackground = null;

		public object userData;

		public Toggle Toggle
		{
			get { return GetComponent<Toggle>(); }
		}

		public bool isOn
		{
			get { return Toggle.isOn; }
			set { Toggle.isOn = value; }
		}

		public static ListBoxItem Create(GameObject prefab, string label = null, string subLabel = null, Sprite image = null)
		{
			ListBoxItem item = Instantiate(prefab).GetComponent<ListBoxItem>();
			// The prefab may be a row of the scene that its screen hid to serve as the template
			item.gameObject.SetActive(true);
			item.SetLabels(label, subLabel, image);
			return item;
		}

		public static ListBoxItem Create(GameObject prefab, string label, Sprite image)
		{
			return Create(prefab, label, null, image);
		}

		// A fleet row: tail, make and model, and the facility the aircraft is in
		public static ListBoxItem CreateFleetListItem(GameObject prefab, string tail, string model, string facilityName)
		{
			ListBoxItem item = Create(prefab, tail, model);
			item._textFacility.text = facilityName;
			return item;
		}

		// Fills this row of the movement table (made from the prefab) with a movement: tail, time,
		// facility and the arrival or departure icon
		public ListBoxItem CreateMovementTableItem(GameObject prefab, string tail, string time, string facility, Sprite image)
		{
			SetLabels(tail, time, image);
			_textFacility.text = facility;
			return this;
		}

		public void SetColor(Color textColor, Color backgroundColor)
		{
			_textLabel.color = textColor;
			_textSubLabel.color = textColor;
			_textFacility.color = textColor;
			_imageBackground.color = backgroundColor;
		}

		private void SetLabels(string label, string subLabel, Sprite image)
		{
			_textLabel.text = label ?? string.Empty;
			_textSubLabel.text = subLabel ?? string.Empty;
			if (image != null)
			{
				_image.sprite = image;
			}
		}
	}
}
