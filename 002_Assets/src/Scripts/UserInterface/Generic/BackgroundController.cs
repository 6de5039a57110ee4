using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Generic
{
	// On the app's background graphic. The screenshot of a floor plan hides the backgrounds
	// (visible = false) so that the picture can be cropped to what is drawn.
	public class BackgroundController : MonoBehaviour
	{
		private static readonly List<BackgroundController> m_Backgrounds = new List<BackgroundController>();
		private static bool m_Visible = true;

		public static bool visible
		{
			set
			{
				m_Visible = value;
				foreach (var background in m_Backgrounds)
				{
					background.GetComponent<Graphic>().enabled = value;
				}
			}
		}

		void OnEnable()
		{
			m_Backgrounds.Add(this);
			GetComponent<Graphic>().enabled = m_Visible;
		}

		void OnDisable()
		{
			m_Backgrounds.Remove(this);
		}
	}
}
