/*
 * A collapsible category row in an aircraft list. For each known make that has models in the
 * category, it creates a make item under a given container and adds that make's model items to a
 * shared ListBox. Toggling the row rotates the arrow and shows or hides its make items. It keeps
 * lists of make and model items so RemoveModel and Release can take them back out of the ListBox
 * and destroy them.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Generic;

namespace UserInterface.Tab
{
	public class ListBoxItem_AircraftCategory : MonoBehaviour
	{
		[SerializeField] private GameObject m_PrefabListBoxMakeItem;
		[SerializeField] private RectTransform m_Arrow;

		private ListBox m_ListBox = null;
		private List<ListBoxItem_AircraftMake> m_MakeItems = new List<ListBoxItem_AircraftMake>();
		private List<ListBoxItem> m_ModelItems = new List<ListBoxItem>();


		/// <summary>
		/// Makes follow the order of Data.AppData.aircraftTypes and are matched to models by
		/// makeName; makes with no models are skipped. The row starts collapsed.
		/// </summary>
		public void Initialize(List<Data.Json.AircraftModel> categoryModels, ListBox listBox,
			Transform makeListBoxContainer, ToggleGroup makeToggleGroup, ListBoxItem_AircraftModel.AircraftModelCallback onChangedFavoriteCB)
		{
			m_ListBox = listBox;

			for (int i = 0; i < Data.AppData.aircraftTypes.Count; ++i)
			{
				var make = Data.AppData.aircraftTypes[i];
				List<Data.Json.AircraftModel> models = categoryModels.FindAll(model => model.make.makeName == make.makeName);

				if (models.Count == 0)
				{
					continue;
				}

				var item = ListBoxItem.Create(m_PrefabListBoxMakeItem, make.makeName);
				item.userData = make;
				item.transform.SetParent(makeListBoxContainer);
				// The scale is reset to 1 after reparenting.
				item.transform.localScale = Vector3.one;

				var makeItem = item.GetComponent<ListBoxItem_AircraftMake>();
				var lbItems = makeItem.Initialize(models.ToArray(), onChangedFavoriteCB);
				makeItem.GetComponent<Toggle>().group = makeToggleGroup;

				foreach (var lbItem in lbItems)
				{
					listBox.AddItem(lbItem);
				}

				m_MakeItems.Add(makeItem);
				m_ModelItems.AddRange(lbItems);
			}

			GetComponent<Toggle>().isOn = false;
			OnClick_Item(false);
		}


		public void OnClick_Item(bool isOn)
		{
			if (isOn)
			{
				m_Arrow.localEulerAngles = new Vector3(0f, 0f, -180f);
			}
			else
			{
				m_Arrow.localEulerAngles = Vector3.zero;
			}

			foreach (var item in m_MakeItems)
			{
				item.gameObject.SetActive(isOn);
				item.Collapse();
			}
		}


		/// <summary>
		/// Every make is told to remove the model, and makes left empty are destroyed.
		/// </summary>
		public void RemoveModel(int modelID)
		{
			var index = m_ModelItems.FindIndex(lbi => lbi.GetComponent<ListBoxItem_AircraftModel>().Model.id == modelID);

			if (index < 0)
			{
				return;
			}

			var item = m_ModelItems[index];
			m_ModelItems.RemoveAt(index);
			m_ListBox.RemoveItem(item);

			for (int i = 0; i < m_MakeItems.Count; ++i)
			{
				m_MakeItems[i].RemoveModel(modelID);
				if (m_MakeItems[i].ModelCount == 0)
				{
					Destroy(m_MakeItems[i].gameObject);
					// The i-- keeps the loop from skipping the make that shifts into slot i. For
					// example, when index 1 of 3 is removed, the old index 2 is checked next as
					// index 1.
					m_MakeItems.RemoveAt(i--);
				}
			}
		}


		public void SortToTop()
		{
			for (int i = m_MakeItems.Count - 1; i >= 0; --i)
			{
				m_MakeItems[i].SortToTop();
			}

			transform.SetAsFirstSibling();
		}


		/// <summary>
		/// Model items are removed from the shared ListBox before being destroyed, so it holds no
		/// destroyed entries.
		/// </summary>
		public void Release()
		{
			foreach (var makeItem in m_MakeItems)
			{
				Destroy(makeItem.gameObject);
			}
			m_MakeItems.Clear();

			foreach (var modelItem in m_ModelItems)
			{
				m_ListBox.RemoveItem(modelItem);
				Destroy(modelItem.gameObject);
			}
			m_ModelItems.Clear();

			Destroy(gameObject);
		}
	}
}
