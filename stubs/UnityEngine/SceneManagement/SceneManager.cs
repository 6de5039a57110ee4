// Stand-in of the Unity engine: UnityEngine.SceneManagement.SceneManager. A scene is a JSON view file
// (Scenes/<name>.json); LoadScene takes effect at the end of the frame, as in Unity.
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        /// <summary>At the end of this frame: destroys the roots not kept by DontDestroyOnLoad, then loads the scene.</summary>
        public static void LoadScene(string sceneName)
        {
            World.s_SceneToLoad = sceneName;
        }
    }
}
