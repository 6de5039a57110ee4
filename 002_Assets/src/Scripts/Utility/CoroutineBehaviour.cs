using System.Collections;
using UnityEngine;

namespace Utility
{
	// Runs coroutines for code that is not a MonoBehaviour, on objects that live on when another scene is loaded.
	public class CoroutineBehaviour : MonoBehaviour
	{
		private static CoroutineBehaviour m_Instance;

		public static CoroutineBehaviour instance
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = Create();
				}
				return m_Instance;
			}
		}

		/// <summary>
		/// Runs the routine on an object of its own, which goes away when the routine ends.
		/// </summary>
		public static void CreateAndStartCoroutine(IEnumerator routine)
		{
			CoroutineBehaviour owner = Create();
			owner.StartCoroutine(owner.RunAndDestroy(routine));
		}

		private static CoroutineBehaviour Create()
		{
			GameObject gameObject = new GameObject(nameof(CoroutineBehaviour));
			DontDestroyOnLoad(gameObject);
			return gameObject.AddComponent<CoroutineBehaviour>();
		}

		private IEnumerator RunAndDestroy(IEnumerator routine)
		{
			yield return routine;
			Destroy(gameObject);
		}
	}
}
