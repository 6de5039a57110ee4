/*
 * A collapsible group row that owns one child list item per aircraft model. Initialize builds the
 * children and starts collapsed. OnClick_Item rotates the arrow and shows or hides every child.
 * The other methods remove a child by model id or move the group to the top of sibling order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Tab
{
	using Generic;
	using Dialogs;
	using Data.Json;

	public class ListBoxItem_AircraftMake : MonoBehaviour
	{
		[SerializeField] GameObject m_PrefabListBoxModelItem;
		List<ListBoxItem> m_ModelItems = new List<ListBoxItem>();
		[SerializeField] RectTransform m_Arrow;

		public int ModelCount { get { return m_ModelItems.Count; } }

		/// <summary>
		/// Children are appended to m_ModelItems, and the returned array is a separate copy of that
		/// list.
		/// </summary>
		public ListBoxItem[] Initialize(AircraftModel[] makeModels, ListBoxItem_AircraftModel.AircraftModelCallback onChangedFavoriteCB)
		{
			for (int i = 0; i < makeModels.Length; ++i)
            {
				AircraftModel model = makeModels[i];
				ListBoxItem item = ListBoxItem.Create(m_PrefabListBoxModelItem, model.modelName, "ICAO: " + model.ICAO, null);
				item.userData = model;
				item.GetComponent<ListBoxItem_AircraftModel>().Initialize(model, onChangedFavoriteCB);
				m_ModelItems.Add(item);
			}
			// Turns the toggle off and then calls OnClick_Item(false) directly, so every new child
			// starts hidden and the arrow starts unrotated.
			GetComponent<Toggle>().isOn = false;
			OnClick_Item(false);
			return m_ModelItems.ToArray();
		}

		public void Collapse()
		{
			OnClick_Item(false);
		}

		public void OnClick_Item(bool isOn)
		{
			if (isOn)
				m_Arrow.localEulerAngles = new Vector3(0, 0, -90);
			else
				m_Arrow.localEulerAngles = Vector3.zero;
			foreach (ListBoxItem item in m_ModelItems)
			{
				// Clears each child's selection before showing or hiding it, so no hidden child
				// stays selected.
				item.isOn = false;
				item.gameObject.SetActive(isOn);
			}
		}

		public void RemoveModel(int modelID)
		{
			// FindIndex returns -1 when no child has this model id, and then nothing is removed.
			int itemIndex = m_ModelItems.FindIndex(lbi => lbi.GetComponent<ListBoxItem_AircraftModel>().Model.id == modelID);
			if (itemIndex >= 0)
            {
				ListBoxItem item = m_ModelItems[itemIndex];
				m_ModelItems.RemoveAt(itemIndex);
				Destroy(item.gameObject);
            }
		}

		public void SortToTop()
		{
			// Walking backward with SetAsFirstSibling keeps list order. For example, items A,B,C
			// give C, then B,C, then A,B,C, and the group row is then placed first among its own
			// siblings.
			for (int i = m_ModelItems.Count - 1; i >= 0; i--)
				m_ModelItems[i].transform.SetAsFirstSibling();
			transform.SetAsFirstSibling();
		}
	}
}
