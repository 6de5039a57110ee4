using UnityEngine;
using UnityEngine.UI;
using Data.Json;

namespace UserInterface.Help
{
	// The help tab's page: the title and text of the help entry picked in the list.
	public class HelpView : MonoBehaviour
	{
		[SerializeField] private Text m_txtTitle;
		[SerializeField] private Text m_txtText;

		public void SetHelp(HelpAsset helpAsset)
		{
			m_txtTitle.text = helpAsset.title;
			m_txtText.text = helpAsset.text;
		}

		public void ClearHelp()
		{
			m_txtTitle.text = "";
			m_txtText.text = "";
		}
	}
}
