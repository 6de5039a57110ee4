// Stand-in of the Unity engine: UnityEngine.MonoBehaviour, the base of scripts.
// Its messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) are found by reflection.
using System.Collections;
using UnityStandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_OnEnableCalled;

        /// <summary>Runs the routine at once up to its first yield, then on each frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return World.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine) => World.StopCoroutine(routine);

        public void StopAllCoroutines() => World.StopAllCoroutines(this);
    }
}
