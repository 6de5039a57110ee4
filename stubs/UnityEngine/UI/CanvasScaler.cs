// Stand-in of the Unity engine: UnityEngine.UI.CanvasScaler, which holds the canvas's reference resolution.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);

        public Vector2 referenceResolution => m_ReferenceResolution;
    }
}
