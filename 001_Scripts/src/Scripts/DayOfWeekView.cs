/*
 * Shows one weekday's abbreviated name from the culture on Config.Instance in a TextMeshPro label;
 * the text is set only in Start, so Day must be assigned before then.
 */
using System;
using TMPro;
using UnityEngine;

namespace Lorderen.DateTimePicker
{
	public class DayOfWeekView : MonoBehaviour {
		[SerializeField]
		private DayOfWeek m_day;
		
		[SerializeField]
		private TextMeshProUGUI m_textView;

		public DayOfWeek Day {
			get => m_day;
			set {
				m_day = value;
			}
		}


		public void Start() {
			UpdateText();
		}

		private void UpdateText() {
			if (m_textView == null) {
				return;
			}

			m_textView.text = Config.Instance.CultureInfo.DateTimeFormat.AbbreviatedDayNames[(int)m_day];
		}
	}
}
