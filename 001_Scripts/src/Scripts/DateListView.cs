/*
 * Builds a list of child items from a prefab under a container, one per date a subclass supplies,
 * and rebuilds it when the IDateTime on the same object changes value. Subclasses provide the
 * dates, which of them are active, and their view level. Awake finds the picker in the parents and
 * the IDateTime on this object. OnEnable starts listening and rebuilds at once, and OnDisable
 * stops listening. Up asks the picker for the level numbered one below GetLevel().
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorderen.DateTimePicker
{
	[RequireComponent(typeof(IDateTime))]
	public abstract class DateListView : MonoBehaviour {
		[SerializeField] 
		private Transform m_container;

		[SerializeField] 
		private DateTimeView m_itemPrefab;

		protected IDateTime m_dateTimeView;
		
		protected IDateTimePicker m_dateTimePicker;
		
		private List<DateTimeView> m_items;

		/// <summary>
		/// Last value seen from the IDateTime. It starts as the default DateTime, so the first
		/// change is compared against that.
		/// </summary>
		private DateTime m_value;



		protected virtual void Awake() {
			m_dateTimePicker = GetComponentInParent<IDateTimePicker>();
			m_dateTimeView = GetComponent<IDateTime>();
		}

		protected virtual void OnEnable() {
			m_dateTimeView.OnValueChanged.AddListener(OnValueChanged);
			UpdateItems();
		}
		
		protected virtual void OnDisable() {
			m_dateTimeView.OnValueChanged.RemoveListener(OnValueChanged);
		}
		
		
		public void Up() {
			if (m_dateTimePicker == null) {
				Debug.LogWarning("No DateTime Picker available.");
				return;
			}
			
			var level = GetLevel()-1;
			m_dateTimePicker.ChangeViewLevel(level, m_dateTimeView.Value);
		}
		
		
		
		protected abstract IEnumerable<DateTime> GetDates();
		protected abstract bool IsActiveDate(DateTime date);

		protected abstract DateTimeViewLevel GetLevel();
		
		

		/// <summary>
		/// Rebuilds only when the new value differs at the view's Level or any coarser level. For
		/// example, a month view ignores a change of day within the same month.
		/// </summary>
		private void OnValueChanged(DateTime value) {
			var changed = HasChanged(value);
			m_value = value;

			if (changed) {
				UpdateItems();
			}
		}

		private void UpdateItems() {
			if (m_container == null) {
				return;
			}
			
			ClearItems();
			CreateItems();
		}

		/// <summary>
		/// Destroys every child of the container, not only items made here. It walks from last to
		/// first so the indices stay valid while children are removed immediately.
		/// </summary>
		private void ClearItems() {
			for (int i = m_container.childCount - 1; i >= 0; i--) {
				DestroyImmediate(m_container.GetChild(i).gameObject);
			}

			m_items = null;
		}

		private void CreateItems() {
			m_items = new List<DateTimeView>();
			// Without a prefab, the list stays empty rather than null.
			if (m_itemPrefab == null) {
				return;
			}

			foreach (DateTime date in GetDates()) {
				CreateItem(date, IsActiveDate(date));
			}
		}

		private void CreateItem(DateTime date, bool active) {
			DateTimeView item = Instantiate(m_itemPrefab, m_container);
			item.Value = date;
			item.Active = active;
			item.gameObject.SetActive(true);
			m_items.Add(item);
		}
		
		private bool HasChanged(DateTime newValue) {
			var level = m_dateTimeView.Level;
			return !DateTimeUtils.AreEqual(m_value, newValue, level, true);
		}
	}
}
