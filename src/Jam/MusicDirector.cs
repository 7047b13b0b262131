/*
 * Keeps one persistent director that turns each scene load into a music state and asks the
 * MusicPlayer to crossfade to that state's track. Awake enforces the singleton, creates a bare
 * MusicPlayer when none exists and subscribes to sceneLoaded, which OnDestroy removes again.
 * SetState filters repeated states, then resolves the serialized track and hands it to the player
 * with a fade length.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Jam
{
    [DisallowMultipleComponent]
    public sealed class MusicDirector : MonoBehaviour
    {
        public static MusicDirector Instance { get; private set; }

        [Header("Themes")]
        [SerializeField] private MusicTrack slideshow;
        [SerializeField] private MusicTrack mainMenu;
        [SerializeField] private MusicTrack gamePlay;
        [SerializeField] private MusicTrack credits;
        [SerializeField] private MusicTrack leaderboard;
        [SerializeField] private MusicTrack gameOverMenu; 

        [Header("Behavior")]
        [SerializeField] private float defaultFadeSeconds = 0.8f;
        [SerializeField, Tooltip("Ignore duplicate SetState calls within this window")]
        private float debounceSeconds = 0.05f;

        private MusicState _current;
        /// <summary>
        /// Starting far in the past lets the first SetState pass the time check whatever
        /// debounceSeconds is.
        /// </summary>
        private float _lastSetTime = -999f;

        private void Awake()
        {
            // A duplicate destroys its whole GameObject and returns before subscribing, so only
            // the first director reacts to scene loads.
            if (Instance && Instance != this) { Destroy(gameObject); return; }
            Instance = this; DontDestroyOnLoad(gameObject);

            // Ensure the player exists; bootstrap if needed.
            if (MusicPlayer.Instance == null)
            {
                var go = new GameObject("MusicPlayer");
                go.AddComponent<MusicPlayer>(); // persists itself
            }

            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
        
        private void OnSceneLoaded(Scene s, LoadSceneMode mode)
        {
            // Match on substrings to be safe.
            var name = s.name.ToLowerInvariant();
            // The first match wins, so order matters: a name containing both "leader" and "menu"
            // selects Leaderboard, and one with "over" and "menu" the game over theme. A name
            // matching none plays GamePlay.
            if (name.Contains("credit")) SetState(MusicState.Credits);
            else if (name.Contains("leader")) SetState(MusicState.Leaderboard);
            else if (name.Contains("over")) SetState(MusicState.GameOverMenu);
            else if (name.Contains("menu")) SetState(MusicState.MainMenu);
            else SetState(MusicState.GamePlay);
        }

        /// <summary>
        /// A negative fadeSeconds means defaultFadeSeconds. _current starts at the enum's default
        /// value, so a first call for that value plays nothing.
        /// </summary>
        public void SetState(MusicState state, float fadeSeconds = -1f)
        {
            // debounce + same-state shortcut
            if (Time.unscaledTime - _lastSetTime < debounceSeconds && state == _current) return;
            _lastSetTime = Time.unscaledTime;

            if (fadeSeconds < 0f) fadeSeconds = defaultFadeSeconds;
            if (state == _current) return;

            // The state is stored before the track lookup, so a state with no track assigned is
            // still recorded and a repeat request for it returns early.
            _current = state;
            var track = ResolveTrack(state);
            if (track == null) return;

            if (MusicPlayer.Instance != null)
                MusicPlayer.Instance.Play(track, fadeSeconds);
        }

        public MusicState Current => _current;

        /// <summary>
        /// Any state not listed falls back to the main menu track; an unassigned field yields null,
        /// which SetState skips.
        /// </summary>
        private MusicTrack ResolveTrack(MusicState s) => s switch
        {
            MusicState.Slideshow   => slideshow,
            MusicState.MainMenu    => mainMenu,
            MusicState.GamePlay    => gamePlay,
            MusicState.Credits     => credits,
            MusicState.Leaderboard => leaderboard,
            MusicState.GameOverMenu => gameOverMenu,
            _ => mainMenu
        };
    }

}
