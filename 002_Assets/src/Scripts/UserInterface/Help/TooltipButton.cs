using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Data.User;

namespace UserInterface.Help
{
	// A control with a tooltip: while the pointer is over it (and the user's preferences display tooltips)
	// the tooltip shows TooltipText. Disabled, it shows none.
	public class TooltipButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] private string m_TooltipText;
		[SerializeField] private Text m_txtTooltip;

		public string TooltipText
		{
			get { return m_TooltipText; }
			set
			{
				m_TooltipText = value;
				m_txtTooltip.text = value;
			}
		}

		void Awake()
		{
			m_txtTooltip.gameObject.SetActive(false);
		}

		void OnDisable()
		{
			m_txtTooltip.gameObject.SetActive(false);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			m_txtTooltip.text = m_TooltipText;
			m_txtTooltip.gameObject.SetActive(UserProfile.currentUser.userPrefs.displayTooltips);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			m_txtTooltip.gameObject.SetActive(false);
		}
	}
}
