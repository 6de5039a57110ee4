/*
 * Switches the picker to the view level matching the picked element's level, passing the element's
 * date.
 */
using UnityEngine;

namespace Lorderen.DateTimePicker
{
	public class PickLevelAction : PickAction {
		public override void OnPick(IDateTime date, IDateTimePicker picker) {
			var level = (DateTimeViewLevel)date.Level;
			picker.ChangeViewLevel(level, date.Value);
		}
	}

}
