using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UserInterface.Help
{
	// While its tab is open (enabled): the Tab key selects the tab's next field, Shift+Tab the previous one.
	public class TabNavigation : MonoBehaviour
	{
		void Update()
		{
			if (!Input.GetKeyDown(KeyCode.Tab))
				return;

			Selectable[] fields = GetComponentsInChildren<Selectable>();
			if (fields.Length == 0)
				return;

			var step = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? -1 : 1;
			var current = System.Array.FindIndex(fields, f => f.gameObject == EventSystem.current.currentSelectedGameObject);
			// With nothing selected, the first step lands on the first field going forward or on
			// the last field going back.
			var next = current >= 0 ? current : (step > 0 ? fields.Length - 1 : 0);
			for (var i = 0; i < fields.Length; i++)
			{
				// Adding the length keeps the index non-negative when stepping back.
				next = (next + step + fields.Length) % fields.Length;
				if (fields[next].IsInteractable())
				{
					fields[next].Select();
					return;
				}
			}
		}
	}
}
