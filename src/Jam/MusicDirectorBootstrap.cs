using UnityEngine;

namespace Jam
{
    public sealed class MusicDirectorBootstrap : MonoBehaviour
    {
        private void Awake()
        {
            if (MusicDirector.Instance == null)
            {
                var go = new GameObject("MusicDirector");
                go.AddComponent<MusicDirector>(); // persists & wires itself
            }
            // Removed either way. A newly created director persists through its own Awake.
            Destroy(gameObject);
        }
    }

}
