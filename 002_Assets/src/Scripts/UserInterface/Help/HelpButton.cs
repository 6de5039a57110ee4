using UnityEngine;

namespace UserInterface.Help
{
	// A tab's help button: a click shows or hides the tab's help; the tab closes it when it closes.
	public class HelpButton : MonoBehaviour
	{
		[SerializeField] private GameObject m_Help;

		void Awake()
		{
			CloseHelp();
		}

		public void OnClick_Help()
		{
			m_Help.SetActive(!m_Help.activeSelf);
		}

		public void CloseHelp()
		{
			m_Help.SetActive(false);
		}
	}
}
