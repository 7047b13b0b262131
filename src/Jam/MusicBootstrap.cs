using UnityEngine;

namespace Jam
{
    /// <summary>
    /// Scene-placed helper that makes sure one MusicPlayer exists and then removes itself.
    /// </summary>
    public sealed class MusicBootstrap : MonoBehaviour
    {
        [SerializeField] private MusicPlayer _prefab;

        private void Awake()
        {
            // Only create if missing.
            if (MusicPlayer.Instance == null)
            {
                if (_prefab)
                {
                    var go = Instantiate(_prefab);
                    // Instantiate gives the copy a (Clone) suffix, so renaming keeps the hierarchy
                    // name stable.
                    go.name = "MusicPlayer";
                }
                else
                {
                    // Fallback: create a component holder.
                    var go = new GameObject("MusicPlayer");
                    go.AddComponent<MusicPlayer>(); // singleton component persists itself
                }
            }

            // Self-destruct to avoid playing a second music source.
            Destroy(gameObject);
        }
    }
}
