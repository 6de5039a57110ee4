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

			var tmpDate = picker.SelectedDateTime;
			var smallUnit = m_includeLargerUnits ? DateTimeLevel.Year : date.Level;
			var bigUnit = m_includeSmallerUnits ? DateTimeLevel.Second : date.Level;
			for (var unit = smallUnit; unit <= bigUnit; unit++) {
				tmpDate = tmpDate.UpdateComponent(unit, date.Value);
			}

			picker.SelectedDateTime = tmpDate;
		}
	}




}
