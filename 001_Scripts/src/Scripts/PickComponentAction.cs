/*
 * Replaces the picker's selected date component at the picked element's level with that element's
 * value, then stores the result.
 */
using UnityEngine;

namespace Lorderen.DateTimePicker
{
	public class PickComponentAction : PickAction {
		public override void OnPick(IDateTime date, IDateTimePicker picker) {
			var newDate = DateTimeUtils.UpdateComponent(picker.SelectedDateTime, date.Level, date.Value);
			picker.SelectedDateTime = newDate;
		}
	}
}
