// Stand-in for the engine's Camera (UnityEngine): only Camera.main, the first enabled camera tagged
// "MainCamera". Nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
    }
}
