/*
 * Shows an intro sequence of sprites in a full-screen panel, advanced by left click, by touch or,
 * optionally, by a per-slide timer, with intro music and an optional pause of game time. Start
 * plays it only when playOnStart is set, and only once per session by way of a static flag; on
 * later starts it disables the gate objects and moves the music to the main-menu state instead.
 * When the splash screen is still showing, the start is delayed until it finishes. StartSlideshow,
 * NextSlide and EndSlideshow share currentSlideIndex, slideshowActive and one timer coroutine,
 * which is stopped before each restart so that only one timer runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace Jam
{
    public class Slideshow : MonoBehaviour
    {
        #region Attributes
        /// <summary>
        /// These objects are switched off only on the bypass path, when the intro has already
        /// played this session.
        /// </summary>
        [Header("Skip-Gate Objects (disabled if intro already played this session)")]
        [SerializeField]
        private GameObject[] gateObjects;

        [Header("Slideshow Options")]
        [SerializeField]
        [Tooltip("Automatically play the slideshow as the game starts")]
        private bool playOnStart = false;

        [SerializeField]
        [Tooltip("Set Time.timeScale to 0 during the slideshow")]
        private bool pauseTime = false;
        
        [SerializeField] 
        [Tooltip("Automatically advance the slideshow after a set duration")]
        private bool automaticallyAdvanceSlides;

        [SerializeField]
        [Tooltip("End the Slideshow after the player saw all the slides")]
        private bool automaticallyEndSlideshow = true;
        
        [SerializeField]
        [Tooltip("Default time to wait before automatically advancing to the next slide")]
        private float defaultSlideDuration = 5.0f;
        
        [SerializeField]
        [Tooltip("Optional per-slide overrides for automatic progression. Values <= 0 fall back to the default duration.")]
        private List<float> slideDurations = new List<float>();

        [Header("References")]
        [SerializeField]
        private GameObject slideshowScreen;
        [SerializeField]
        private Image slideImage;
        [SerializeField]
        private GameObject skipIndicator;

        /// <summary>
        /// Serialized for inspection only as a start point: StartSlideshow always resets it to 0.
        /// </summary>
        [Header("Slides")]
        [SerializeField]
        private int currentSlideIndex = 0;
        [SerializeField]
        private List<Sprite> slides;
        
        [Header("Audio")]
        [SerializeField]
        private AudioClip slideshowMusic;
        [SerializeField]
        private MusicTrack introMusicTrack;
        private AudioSource slideshowAudioSource;

        private Coroutine slideTimerCoroutine;
        /// <summary>
        /// Holds the time scale that was in place before StartSlideshow set it to zero;
        /// EndSlideshow restores it only while timeWasPaused is true.
        /// </summary>
        private float previousTimeScale = 1.0f;
        private bool timeWasPaused;
        private bool slideshowActive;

        /// <summary>
        /// True after the intro has played once this session. Skips the
        /// slideshow on subsequent starts and goes straight to the menu.
        /// </summary>
        private static bool s_IntroPlayedThisSession;
        #endregion
        #region System

        void Awake()
        {
            // Hides the indicator before any Start runs, so it is shown only while a slideshow is
            // active.
            ShowSkipIndicator(false);
        }

        void Start()
        {
            if (!playOnStart) return;

            // Already seen this session — skip the slideshow entirely and put the
            // game straight into MainMenu state + unblock the menu UI gates.
            if (s_IntroPlayedThisSession)
            {
                BypassSlideshowToMenuReady();
                return;
            }

            // Set before the slideshow actually appears, so a later Start in the same session
            // bypasses it even while this one is still waiting on the splash screen.
            s_IntroPlayedThisSession = true;

            if (SplashScreen.isFinished)
            {
                StartSlideshow();
            }
            else
            {
                StartCoroutine(WaitForSplashScreenThenStart());
            }
        }

        private IEnumerator WaitForSplashScreenThenStart()
        {
            // Polled once per frame until the splash screen reports that it is finished.
            while (!SplashScreen.isFinished)
            {
                yield return null;
            }

            StartSlideshow();
        }

        public void StartSlideshow()
        {
            Debug.Log("Slideshow started");

            if (MusicDirector.Instance != null) MusicDirector.Instance.SetState(MusicState.Slideshow);

            // Stopping any running timer and music first lets StartSlideshow be called again
            // without stacking a second timer or track.
            StopSlideTimer();
            StopSlideshowMusic();

            slideshowScreen.SetActive(true);

            if (slideImage != null)
            {
                slideImage.gameObject.SetActive(true);
            }
            ShowSkipIndicator(true);

            slideshowActive = true;

            currentSlideIndex = 0;
            ApplySlideImage();
            StartSlideshowMusic();

            if (pauseTime)
            {
                timeWasPaused = true;
                previousTimeScale = Time.timeScale;
                Time.timeScale = 0f;
            }
            else
            {
                timeWasPaused = false;
            }

            // Called after the first sprite is applied, so the timer measures how long that slide
            // is on screen.
            StartSlideTimer();
        }

        public void NextSlide()
        {
            Debug.Log("Next Slide");

            // Clicks and timer calls are ignored once the slideshow has ended or before it starts.
            if (!slideshowActive) return;
            // With no slides there is nothing to show, so the slideshow ends on the first advance.
            if (slides == null || slides.Count == 0)
            {
                EndSlideshow();
                return;
            }

            StopSlideTimer();

            // On the last slide with automaticallyEndSlideshow off, the slide stays and no new
            // timer starts, so the slideshow stays up until EndSlideshow is called from elsewhere.
            if (IsOnLastSlide())
            {
                if (automaticallyEndSlideshow)
                {
                    EndSlideshow();
                }
                return;
            }

            currentSlideIndex = Mathf.Clamp(currentSlideIndex + 1, 0, slides.Count - 1);
            ApplySlideImage();

            StartSlideTimer();
        }

        public void EndSlideshow()
        {
            Debug.Log("End Slideshow");

            StopSlideTimer();

            if (MusicDirector.Instance != null) MusicDirector.Instance.SetState(MusicState.MainMenu);

            slideshowActive = false;

            slideshowScreen.SetActive(false);

            if (slideImage != null)
            {
                slideImage.gameObject.SetActive(false);
            }
            ShowSkipIndicator(false);

            // Only restores the time scale if this slideshow zeroed it, leaving an unpaused game
            // untouched.
            if (timeWasPaused)
            {
                Time.timeScale = previousTimeScale;
                timeWasPaused = false;
            }
        }

        private void BypassSlideshowToMenuReady()
        {
            // Disable all skip-gate objects
            if (gateObjects != null)
            {
                for (int i = 0; i < gateObjects.Length; i++)
                {
                    if (gateObjects[i] != null) gateObjects[i].SetActive(false);
                }
            }

            // Forces normal speed whatever the scale was, since the slideshow that would have
            // restored it never ran.
            Time.timeScale = 1f;
            if (MusicDirector.Instance != null) MusicDirector.Instance.SetState(MusicState.MainMenu);
        }

        /// <summary>
        /// Editor-only: clears the per-session "intro already played" flag so the next
        /// Play press shows the slideshow again.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public static void __ResetIntroFlagForEditor()
        {
            // Because of the Conditional attribute, calls to this method compile away unless
            // UNITY_EDITOR is defined, so builds keep the flag once set.
            s_IntroPlayedThisSession = false;
        }

        public void ApplySlideImage()
        {
            if (slides == null || slides.Count == 0) return;
            // An index beyond the list leaves the current sprite in place.
            if (currentSlideIndex >= slides.Count) return;

            slideImage.sprite = slides[currentSlideIndex];
        }
        #endregion

        #region Update
        void Update()
        {
            if (!slideshowActive) return;

            // One advance per frame at most, even when a click and a touch arrive together.
            if (MouseClicked() || TouchBegan())
            {
                NextSlide();
            }
        }

        private bool MouseClicked()
        {
            return Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame;
        }

        private bool TouchBegan()
        {
            if (Touchscreen.current == null) return false;

            // Any touch that began this frame counts, not only the first finger.
            foreach (var touch in Touchscreen.current.touches)
            {
                if (touch.press.wasPressedThisFrame)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Slides Helpers

        private void StartSlideTimer()
        {
            // A timer starts only when auto-advance is on and the index points at a real slide.
            if (!automaticallyAdvanceSlides) return;
            if (slides == null || slides.Count == 0) return;
            if (currentSlideIndex >= slides.Count) return;

            // Stops any earlier timer so two coroutines never advance the same slideshow.
            StopSlideTimer();
            slideTimerCoroutine = StartCoroutine(SlideTimerCoroutine());
        }

        private void StopSlideTimer()
        {
            if (slideTimerCoroutine != null)
            {
                StopCoroutine(slideTimerCoroutine);
                slideTimerCoroutine = null;
            }
        }

        private void ShowSkipIndicator(bool show)
        {
            if (skipIndicator == null) return;

            // Calls SetActive only when the state actually changes.
            if (skipIndicator.activeSelf != show)
            {
                skipIndicator.SetActive(show);
            }
        }

        private void StartSlideshowMusic()
        {
            // The MusicTrack takes precedence over the plain clip; when no MusicPlayer exists one
            // is created on a new GameObject, and the track is then played through Instance.
            if (introMusicTrack == null && slideshowMusic == null) return;
            if (MusicPlayer.Instance == null)
            {
                var go = new GameObject("MusicPlayer");
                go.AddComponent<MusicPlayer>();
            }
            if (introMusicTrack != null)
                MusicPlayer.Instance.Play(introMusicTrack);
            else
                MusicPlayer.Instance.Play(slideshowMusic);
        }

        private void StopSlideshowMusic()
        {
            // Skipped when there is no MusicPlayer, so the first start does not create one just to
            // stop it.
            if (MusicPlayer.Instance != null)
                MusicPlayer.Instance.Stop(0.1f);
        }

        #endregion

        #region Coroutines
        private IEnumerator SlideTimerCoroutine()
        {
            float duration = GetSlideDuration(currentSlideIndex);

            // With time paused the wait adds up unscaled frame times, because scaled time would
            // never advance at a time scale of 0; at 60 fps a 5 second slide takes about 300
            // frames.
            if (pauseTime)
            {
                for (float elapsed = 0f; elapsed < duration; elapsed += Time.unscaledDeltaTime)
                {
                    yield return null;
                }
            }
            else
            {
                yield return new WaitForSecondsRealtime(duration);
            }

            // Cleared before NextSlide runs, so the StopSlideTimer inside it does not stop this
            // coroutine while it is still executing.
            slideTimerCoroutine = null;

            // When automaticallyEndSlideshow is off, NextSlide on the last slide returns without
            // starting a new timer, so the slide stays on screen.
            if (automaticallyEndSlideshow && IsOnLastSlide())
            {
                EndSlideshow();
            }
            else
            {
                NextSlide();
            }
        }
        #endregion

        #region Coroutine Helpers
        private float GetSlideDuration(int slideIndex)
        {
            // Example: slideDurations [2, 0] with a default of 5 gives 2 for slide 0, 5 for slide
            // 1 (zero falls back) and 5 for slide 2 (outside the list).
            if (slideDurations != null && slideIndex >= 0 && slideIndex < slideDurations.Count)
            {
                float overrideDuration = slideDurations[slideIndex];
                if (overrideDuration > 0f)
                {
                    return overrideDuration;
                }
            }

            // Clamped so a negative default means advancing immediately, never waiting a negative
            // time.
            return Mathf.Max(0f, defaultSlideDuration);
        }

        private bool IsOnLastSlide()
        {
            // Uses >= so an index past the end also counts as the last slide; an empty list never
            // does.
            return slides != null && slides.Count > 0 && currentSlideIndex >= slides.Count - 1;
        }
        #endregion
    }
}
