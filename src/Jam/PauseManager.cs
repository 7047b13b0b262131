using UnityEngine;

namespace Jam
{
    /// <summary>
    /// Pauses the game by stopping scaled time. A pause button calls TogglePause.
    /// </summary>
    public class PauseManager : MonoBehaviour
    {
        public static PauseManager Instance { get; private set; }

        public bool Paused { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            // Leaving the scene while paused must not leave time stopped.
            if (Instance == this)
            {
                Instance = null;
                if (Paused)
                {
                    Time.timeScale = 1f;
                }
            }
        }

        public void TogglePause()
        {
            Paused = !Paused;
            Time.timeScale = Paused ? 0f : 1f;
        }
    }
}
