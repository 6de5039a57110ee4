// Stand-in of the Unity engine: UnityEngine.Behaviour, a component that can be enabled and disabled.
using UnityStandIn;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;

        /// <summary>Enabling calls OnEnable and disabling calls OnDisable when the object is active.</summary>
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && !ReferenceEquals(m_GameObject, null) && m_GameObject.activeInHierarchy)
                {
                    if (value)
                        World.Enable(mb);
                    else
                        World.Disable(mb);
                }
            }
        }

        /// <summary>As in Unity, a script counts only from its OnEnable to its OnDisable.</summary>
        public bool isActiveAndEnabled => m_Enabled && !ReferenceEquals(m_GameObject, null) && m_GameObject.activeInHierarchy && (!(this is MonoBehaviour mb) || mb.m_OnEnableCalled);
    }
}
