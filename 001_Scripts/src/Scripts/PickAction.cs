/*
 * Base for behaviours run when a date element is picked, given that element and the picker.
 */
using UnityEngine;

namespace Lorderen.DateTimePicker
{
	public abstract class PickAction : MonoBehaviour {
		public abstract void OnPick(IDateTime date, IDateTimePicker picker);
	}
}
