using UnityEngine;
using UnityEngine.EventSystems;

namespace UserInterface.Help
{
	// On a forecaster row's tail text: the tail that the row's bar stands for, which the text's tooltip
	// shows when the pointer is over it (the bar was too short to write the tail in it).
	public class TailTextPointerEvents : MonoBehaviour, IPointerEnterHandler
	{
		public string TailText { get; set; }

		public void OnPointerEnter(PointerEventData eventData)
		{
			GetComponent<TooltipButton>().TooltipText = TailText;
		}
	}
}
