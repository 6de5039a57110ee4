/*
 * Writes a picked item's date into the picker's selection: the whole value if both flags are set,
 * otherwise only the units from Year or the item's level through the item's level or Second.
 */
using UnityEngine;

namespace Lorderen.DateTimePicker
{
	public class PickValueAction : PickAction {
		[SerializeField]
		private bool m_includeLargerUnits = true;
		
		[SerializeField]
		private bool m_includeSmallerUnits;
		
		public override void OnPick(IDateTime date, IDateTimePicker picker) {
			if (m_includeLargerUnits && m_includeSmallerUnits) {
				picker.SelectedDateTime = date.Value;
				return;
			}

			var pickedDate = picker.SelectedDateTime;
			var firstUnit = m_includeLargerUnits ? DateTimeLevel.Year : date.Level;
			var lastUnit = m_includeSmallerUnits ? DateTimeLevel.Second : date.Level;
			// Year is copied before Month, so day capping uses the new year.
			for (var unit = firstUnit; unit <= lastUnit; unit++) {
				pickedDate = pickedDate.UpdateComponent(unit, date.Value);
			}

			picker.SelectedDateTime = pickedDate;
		}
	}




}
