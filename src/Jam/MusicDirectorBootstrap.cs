using UnityEngine;

namespace Jam
{
    public sealed class MusicDirectorBootstrap : MonoBehaviour
    {
        // The director with its themes set; a bare one made below has no tracks to play.
        [SerializeField] private MusicDirector _prefab;

        private void Awake()
        {
            if (MusicDirector.Instance == null && _prefab)
            {
                Instantiate(_prefab).name = "MusicDirector";
            }
            else if (MusicDirector.Instance == null)
            {
                var go = new GameObject("MusicDirector");
                go.AddComponent<MusicDirector>(); // persists & wires itself
            }
            // Removed either way. A newly created director persists through its own Awake.
            Destroy(gameObject);
        }
    }

}
