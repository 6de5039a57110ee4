// Stand-in of the Unity engine: UnityEngine.EventSystems.UIBehaviour, the base of the UI components.
// Its messages are called by the message loop like any MonoBehaviour's.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}
