using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Generic
{
	// A list of ListBoxItems. Added items go into the container and their toggles into the list's toggle
	// group (unless the item was given a group of its own, shared with other lists), so one item at a time
	// is on; when an item's toggle turns on, by a click or through selectedIndex, onSelectedItemCB gets it.
	public class ListBox : MonoBehaviour
	{
		public delegate void OnSelectedItemCallback(ListBoxItem item);

		public event OnSelectedItemCallback onSelectedItemCB;

		// Components
		[SerializeField] private RectTransform m_Container = null;
		public ToggleGroup m_ToggleGroup = null;

		// Runtime vars
		private List<ListBoxItem> m_Items = new List<ListBoxItem>();

		public int count
		{
			get { return m_Items.Count; }
		}

		public ReadOnlyCollection<ListBoxItem> Items
		{
			get { return m_Items.AsReadOnly(); }
		}

		// The item that is on, or null
		public ListBoxItem selectedItem
		{
			get { return m_Items.Find(item => item.isOn); }
		}

		// The index of the item that is on, or -1; setting it turns that item on (-1: every item off)
		public int selectedIndex
		{
			get { return m_Items.FindIndex(item => item.isOn); }
			set
			{
				if (value >= 0 && value < m_Items.Count)
				{
					m_Items[value].isOn = true;
				}
				else
				{
					resetItemToggles();
				}
			}
		}

		public void AddItem(ListBoxItem item)
		{
			item.transform.SetParent(m_Container, false);
			if (item.Toggle.group == null)
			{
				// Nothing is selected until an item is picked, even when the group is (re)enabled
				m_ToggleGroup.allowSwitchOff = true;
				item.Toggle.group = m_ToggleGroup;
			}
			item.Toggle.onValueChanged.AddListener(isOn => OnValueChanged_Item(item, isOn));
			m_Items.Add(item);
		}

		// A folder of the facilities list: it opens and closes with its own toggle instead of being selected
		public void AddFacilityFolder(ListBoxItem folder)
		{
			folder.transform.SetParent(m_Container, false);
			m_Items.Add(folder);
		}

		// Takes the item out of the list; the caller destroys it
		public void RemoveItem(ListBoxItem item)
		{
			m_Items.Remove(item);
		}

		public void Clear()
		{
			foreach (ListBoxItem item in m_Items)
			{
				Destroy(item.gameObject);
			}
			m_Items.Clear();
		}

		public ListBoxItem[] GetItems()
		{
			return m_Items.ToArray();
		}

		public int FindSelectedToggle()
		{
			return selectedIndex;
		}

		public void resetItemToggles()
		{
			foreach (ListBoxItem item in m_Items)
			{
				item.isOn = false;
			}
		}

		private void OnValueChanged_Item(ListBoxItem item, bool isOn)
		{
			if (isOn && m_Items.Contains(item))
			{
				onSelectedItemCB?.Invoke(item);
			}
		}
	}
}
