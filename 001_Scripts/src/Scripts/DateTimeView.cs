/*
 * A single date item that holds a DateTime plus three flags, Active, Today and Selected, and
 * raises events when the value or a flag changes. Awake finds the picker in the parents and sets
 * the current time unless a value was assigned first. While enabled, it follows the picker's
 * selected date and recomputes Selected by comparing at its compare level. Select hands itself and
 * the picker to the configured PickAction.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Lorderen.DateTimePicker
{
	public class DateTimeView : MonoBehaviour, IDateTime {
		[SerializeField]
		private PickAction m_pickAction;
		
		[SerializeField]
		protected UnityEvent<DateTime> m_onValueChanged = new();

		[SerializeField]
		protected UnityEvent<DateProperty, bool> m_onPropertyChanged = new();
		
		[SerializeField]
		private DateTimeLevel m_compareLevel;
		
		[SerializeField]
		private bool m_compareParentAttributes;
		
		/// <summary>
		/// Set by the Value setter, so Awake does not overwrite a value assigned before it runs.
		/// </summary>
		private bool m_valueSet;

		private IDateTimePicker m_dateTimePicker;
		
		private DateTime m_value;
		private bool m_active;
		private bool m_today;
		private bool m_selected;



		private void Awake() {
			m_dateTimePicker = GetComponentInParent<IDateTimePicker>();
			if (!m_valueSet) {
				Value = DateTime.Now;
			}
		}
		
		private void OnEnable() {
			if (m_dateTimePicker != null) {
				m_dateTimePicker.OnDateTimeChanged.AddListener(OnSelectedDateTimeChanged);
				OnSelectedDateTimeChanged(m_dateTimePicker.SelectedDateTime);
			}
		}

		private void OnDisable() {
			if (m_dateTimePicker != null) {
				m_dateTimePicker.OnDateTimeChanged.RemoveListener(OnSelectedDateTimeChanged);
			}
		}
		
		
		
		public DateTime Value {
			get => m_value;
			set {
				// Events fire only on an actual change. OnValueChanged runs before Today and
				// Selected are updated, so its listeners still see the old flags.
				if (m_value != value) {
					m_value = value;
					m_valueSet = true;

					m_onValueChanged?.Invoke(value);
					Today = m_value.Date == DateTime.Today;
					if (m_dateTimePicker != null) {
						Selected = IsSelectedDate(m_dateTimePicker.SelectedDateTime);
					}
				}
			}
		}
		
		public UnityEvent<DateTime> OnValueChanged => m_onValueChanged;


		public UnityEvent<DateProperty, bool> OnPropertyChanged => m_onPropertyChanged;


		public DateTimeLevel Level => m_compareLevel;

		/// <summary>
		/// Maps a DateProperty to its flag, which bindings read for their initial state. Unknown
		/// properties read as false.
		/// </summary>
		public bool GetProperty(DateProperty property) {
			switch (property) {
				case DateProperty.Active:
					return Active;
				case DateProperty.Selected:
					return Selected;
				case DateProperty.Today:
					return Today;
				default:
					return false;
			}
		}

		public bool Active {
			get => m_active;
			set {
				if (m_active != value) {
					m_active = value;
					m_onPropertyChanged?.Invoke(DateProperty.Active, value);
				}
			}
		}

		public bool Today {
			get => m_today;
			set {
				if (m_today != value) {
					m_today = value;
					m_onPropertyChanged?.Invoke(DateProperty.Today, value);
				}
			}
		}

		public bool Selected {
			get => m_selected;
			private set {
				if (m_selected != value) {
					m_selected = value;
					m_onPropertyChanged?.Invoke(DateProperty.Selected, value);
				}
			}
		}
		


		public void Select() {
			if (m_dateTimePicker == null) {
				return;
			}
			
			if (m_pickAction == null) {
				return;
			}
			
			m_pickAction.OnPick(this, m_dateTimePicker);
		}


        private void OnSelectedDateTimeChanged(DateTime pickerSelectedDate) {
            Selected = IsSelectedDate(pickerSelectedDate);
        }

        /// <summary>
        /// Virtual, so subclasses can redefine what counts as selected. By default it uses AreEqual
        /// with m_compareLevel and m_compareParentAttributes.
        /// </summary>
        protected virtual bool IsSelectedDate(DateTime cmpValue) {
            return DateTimeUtils.AreEqual(m_value, cmpValue, m_compareLevel, m_compareParentAttributes);
        }
        
        /// <summary>
        /// Changes only the compare level; Selected is not recomputed until the value or the
        /// picker's date changes.
        /// </summary>
        internal void SetLevel(DateTimeLevel level) {
            m_compareLevel = level;
        }
	}
}
