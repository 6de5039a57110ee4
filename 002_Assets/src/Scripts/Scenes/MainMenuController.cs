using UnityEngine;
using UserInterface.Tab;

namespace Scenes
{
	// The main menu of the older UI: its buttons open one TabController tab and close the others.
	public class MainMenuController : MonoBehaviour
	{
		[SerializeField] private TabController[] m_Tabs = new TabController[0];

		public void OnClick_Tab(TabController tab)
		{
			bool open = !tab.isOpen;

			foreach (TabController other in m_Tabs)
			{
				if (other.isOpen)
				{
					other.Close();
				}
			}

			if (open)
			{
				tab.Open();
			}
		}
	}
}
