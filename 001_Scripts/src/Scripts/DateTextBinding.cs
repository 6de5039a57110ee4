using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorderen.DateTimePicker
{
	public class DateTextBinding : MonoBehaviour {
		[SerializeField]
		private DateTimeAttribute m_component;
		
		[SerializeField]
		private string m_format;
		

		private TextMeshProUGUI m_output;
		
		private TMP_InputField m_input;
		
		private IDateTime m_data;
		
		private bool m_autoNavigate = true;

		private bool m_instantValidation;
		
		private List<char> dateFormatChars = new List<char> { 'y', 'M', 'd', 'h', 'm', 's' };



		private void Start() {
			m_output = GetComponent<TextMeshProUGUI>();
			m_input = GetComponent<TMP_InputField>();
			m_data = GetComponentInParent<IDateTime>();
			if (m_data != null) {
				m_data.OnValueChanged.AddListener(OnDateTimeChanged);
				OnDateTimeChanged(m_data.Value);
			}

			if (m_input != null) {
				m_instantValidation = m_component != DateTimeAttribute.Date;
				if (m_instantValidation) {
					m_input.onValueChanged.AddListener(HandleInputWhileWriting);
				}
				
				m_input.onEndEdit.AddListener(HandleInputAfterFinishing);
			}
		}
		
		private void OnDestroy() {
			if (m_data != null) {
				m_data.OnValueChanged.RemoveListener(OnDateTimeChanged);
				m_data = null;
			}

			if (m_input != null) {
				if (m_instantValidation) {
					m_input.onValueChanged.RemoveListener(HandleInputWhileWriting);
				}
				
				m_input.onEndEdit.RemoveListener(HandleInputAfterFinishing);
			}
		}
		
		
		
		private void OnDateTimeChanged(DateTime value) {
			if (m_input != null) {
				m_input.SetTextWithoutNotify(GetOutput(value));
			} else if (m_output != null) {
				m_output.text = GetOutput(value);
			}
		}
		
		private string GetOutput(DateTime value) {
			switch (m_component) {
				case DateTimeAttribute.Date:
					var dateFormat = Config.Instance.CultureInfo.DateTimeFormat;
					return value.ToString(m_format, dateFormat);
				
				case DateTimeAttribute.Day:
					return DateTimeUtils.FormatDay(value.Day, m_format);

				case DateTimeAttribute.Month:
					return DateTimeUtils.FormatMonth(value.Month, m_format);
					
				case DateTimeAttribute.Year:
					return DateTimeUtils.FormatYear(value.Year, m_format);

				case DateTimeAttribute.Hour:
					return DateTimeUtils.FormatHour(value.Hour, m_format);
					
				case DateTimeAttribute.Minute:
					return DateTimeUtils.FormatMinute(value.Minute, m_format);
					
				case DateTimeAttribute.Second:
					return DateTimeUtils.FormatSecond(value.Second, m_format);
				
				case DateTimeAttribute.Decade:
					return DateTimeUtils.FormatDecade(value.Year, m_format);
				
				default:
					return "";
			}
		}
		
		
		

		private void HandleInputWhileWriting(string textInput) {
			HandleInput(textInput, false);
		}

		private void HandleInputAfterFinishing(string textInput) {
			HandleInput(textInput, true);
		}

		private void HandleInput(string textInput, bool finished) {
			// Pick a Date from a DatePicker: Try to parse the DateTime with the current picker's date time format
			if (m_component == DateTimeAttribute.Date) {
				if (TryParse(textInput, out var result)) {
					m_data.Value = result;
				}
			} else {
				// Try to parse current input as int
				if (int.TryParse(textInput, out int inputNumber)) {
					// Set value when writing has finished or entering the new value
					if (finished || ShouldNavigateToNextField(inputNumber)) {
						m_data.Value = GetNewDate(inputNumber);
						NavigateToNextField();
					}
				} 
				// For months, pick by abbreviated month names
				else if (m_component == DateTimeAttribute.Month && finished) {
					bool foundMonth = false;
					
					// Value can be a month name or an abbreviation
					if (textInput.Length > 0) { // Prevent ArgumentOutOfRangeException
						int endIndex = Mathf.Min(textInput.Length, 3);
						string lowerCaseInput = textInput.Substring(0, endIndex).ToLower();
						int monthIndex = Config.Instance.DateTimeFormat.MonthNames.ToList().FindIndex(m => m.ToLower().StartsWith(lowerCaseInput));
						
						if (monthIndex >= 0) {// pick found month
							m_data.Value = GetNewDate(monthIndex + 1);// stupid DateTime, index 0 means January, but months start at 1 for January
							foundMonth = true;
							NavigateToNextField();
						}
					}

					if (!foundMonth) {
						// Reset to input date time value
						OnDateTimeChanged(m_data.Value);
					}
				}
			}
		}
		
		private bool TryParse(string textInput, out DateTime result) {
			var format = Config.Instance.CultureInfo;
			if (!string.IsNullOrEmpty(m_format)) {
				string shortFormat = "";
				foreach (var c in m_format) {
					if (dateFormatChars.Contains(c)) {
						shortFormat += c.ToString();
					}
				}
				
				string[] formats = { m_format, shortFormat };
				if (DateTime.TryParseExact(textInput, formats, format, DateTimeStyles.AllowWhiteSpaces, out result)) {
					return true;
				}
			}
			
			return DateTime.TryParse(textInput, format, DateTimeStyles.AllowWhiteSpaces, out result);
		}
		
		
		private DateTime GetNewDate(int value) {
			DateTime input = m_data.Value;
			switch (m_component) {
				case DateTimeAttribute.Day:
					value = Mathf.Clamp(value, 1, DateTime.DaysInMonth(input.Year, input.Month));
					return input.UpdateComponent((DateTimeLevel)m_component, value);
				case DateTimeAttribute.Month:
					value = Mathf.Clamp(value, 1, 12);
					return input.UpdateComponent((DateTimeLevel)m_component, value);
				case DateTimeAttribute.Year:
					value = Mathf.Clamp(value, DateTime.MinValue.Year, DateTime.MaxValue.Year);
					return input.UpdateComponent((DateTimeLevel)m_component, value);
				case DateTimeAttribute.Hour:
					value = Mathf.Clamp(value, 0, 23);
					return input.UpdateComponent((DateTimeLevel)m_component, value);
				case DateTimeAttribute.Minute:
					value = Mathf.Clamp(value, 0, 59);
					return input.UpdateComponent((DateTimeLevel)m_component, value);
				case DateTimeAttribute.Second:
					value = Mathf.Clamp(value, 0, 59);
					return input.UpdateComponent((DateTimeLevel)m_component, value);
				default:
					return input;
			}
		}
		
		// This allows a switch to the next component within the datepicker, e.g. when writing a day like "17", you don't want to wait to navigate too
		private bool ShouldNavigateToNextField(int newValue) {
			if (!m_autoNavigate) {
				return false;
			}
			
			// check if typing more would generate an invalid date
			int moreCharacters = newValue * 10;
			switch (m_component) {
				case DateTimeAttribute.Day:
					return moreCharacters > 31;
				case DateTimeAttribute.Month:
					return moreCharacters > 12;
				case DateTimeAttribute.Year:
					return newValue >= 1000;
				case DateTimeAttribute.Hour:
					return moreCharacters > 24;
				case DateTimeAttribute.Minute:
					return moreCharacters > 59;
				case DateTimeAttribute.Second:
					return moreCharacters > 59;
			}

			return false;
		}
		
		
		private void NavigateToNextField() {
			var nextSelectable = m_input.FindSelectableOnRight();
			if (nextSelectable != null) {
				var otherInput = nextSelectable as TMP_InputField;
				if (otherInput != null) {
					otherInput.ActivateInputField();
					nextSelectable.Select();
				}
			}
		}
		
		#if UNITY_EDITOR
		internal DateTimeAttribute TestComponent { get => m_component; set => m_component = value; }
		internal string TestFormat { get => m_format; set => m_format = value; }
		#endif
	}
}
