/*
 * Crossfades looping music between two AudioSources on one persistent singleton object. Play puts
 * the next clip on the idle source, and FadeTo ramps the active one down and the idle one up to
 * TargetVolume over unscaled time, then swaps their roles. TargetVolume multiplies the user
 * slider, the track level and the saved master volume, and UpdateActiveVolume reapplies it
 * whenever one of them changes. Each Play or Stop stops the running fade coroutine before starting
 * its own.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using Jam;

namespace Jam
{
    [DisallowMultipleComponent]
    public sealed class MusicPlayer : MonoBehaviour
    {
        public static MusicPlayer Instance { get; private set; }

        [SerializeField] private AudioMixerGroup _musicGroup;
        /// <summary>
        /// _a and _b are the two created sources; _active and _idle point at them and swap after
        /// each finished crossfade.
        /// </summary>
        private AudioSource _a, _b, _active, _idle;
        private Coroutine _fadeCo;
        [SerializeField] private float _defaultFadeSecs = 0.8f;
        private float _userVolume = 1f;   // slider (0..1)
        private float _trackVolume = 1f; 
        
        /// <summary>
        /// Example: slider 0.5, track volume 0.8 and saved master 1 give 0.4.
        /// </summary>
        private float TargetVolume => _userVolume * _trackVolume * AudioManager.SavedMasterVolume;

        private void Awake()
        {
            if (Instance && Instance != this) { Destroy(gameObject); return; }
            Instance = this; DontDestroyOnLoad(gameObject);

            _a = gameObject.AddComponent<AudioSource>();
            _b = gameObject.AddComponent<AudioSource>();

            var group = ResolveMusicGroup();
            foreach (var s in new[] { _a, _b })
            {
                s.loop = true; s.playOnAwake = false;
                s.ignoreListenerPause = true;      // stays audible while paused if you want
                s.outputAudioMixerGroup = group;   // <-- key line
                s.volume = 0f;
            }
            _active = _a; _idle = _b;

            _userVolume = AudioManager.SavedMusicVolume;
            UpdateActiveVolume();
        }

        public void Play(AudioClip clip, float fade = -1f)
        {
            if (!clip) return;
            _trackVolume = 1f;
            UpdateActiveVolume();
            var group = ResolveMusicGroup();
            if (_idle) _idle.outputAudioMixerGroup = group;
            if (fade < 0f) fade = _defaultFadeSecs;
            // Interrupting an unfinished crossfade leaves the idle source playing mid-fade; the
            // new FadeTo replaces its clip and restarts it from silence while fading the active
            // source down from its current volume.
            if (_fadeCo != null) StopCoroutine(_fadeCo);
            _fadeCo = StartCoroutine(FadeTo(clip, fade));
        }

        public void Play(MusicTrack track, float fade = -1f)
        {
            if (!track || !track.track) return;

            _trackVolume = Mathf.Clamp01(track.volume);
            var group = ResolveMusicGroup();
            // A track's own output group overrides the music group, only for the source that will
            // play it.
            if (_idle) _idle.outputAudioMixerGroup = track.output ? track.output : group;

            if (fade < 0f) fade = _defaultFadeSecs;
            if (_fadeCo != null) StopCoroutine(_fadeCo);

            // recompute targets for both sources under the new settings
            UpdateActiveVolume();

            _fadeCo = StartCoroutine(FadeTo(track.track, fade));
        }

        public void Stop(float fade = 0.3f)
        {
            if (_fadeCo != null) StopCoroutine(_fadeCo);
            _fadeCo = StartCoroutine(FadeOutStop(fade));
        }

        /// <summary>
        /// Example: with t 0.8, at e 0.4 the outgoing source sits at half its starting volume and
        /// the incoming one at half TargetVolume. With t at or below zero the loop is skipped and
        /// the switch is instant.
        /// </summary>
        private IEnumerator FadeTo(AudioClip next, float t)
        {
            _idle.clip = next; _idle.time = 0f; _idle.volume = 0f; _idle.Play();
            float start = _active.volume, e = 0f;

            while (e < t)
            {
                var k = e / t;
                _active.volume = Mathf.Lerp(start, 0f,   k);
                // TargetVolume is read every frame, so slider or master changes during the fade
                // are followed.
                _idle.volume   = Mathf.Lerp(0f, TargetVolume, k);
                e += Time.unscaledDeltaTime; // not timeScale-bound
                yield return null;
            }

            _active.volume = 0f;
            _active.Stop();
            (_active, _idle) = (_idle, _active);

            // lock final volume to the current target (in case user moved the slider mid-fade)
            UpdateActiveVolume();

            _fadeCo = null;
        }

        public void SetTargetVolume(float linear)
        {
            _userVolume = Mathf.Clamp01(linear);
            UpdateActiveVolume();
            Debug.Log($"[MusicPlayer] SetTargetVolume {TargetVolume}");
        }

        /// <summary>
        /// Mid-crossfade this sets the outgoing source to the target, but the next FadeTo frame
        /// overwrites it; an idle source already fading in is left alone.
        /// </summary>
        private void UpdateActiveVolume()
        {
            // set the audible source immediately…
            if (_active != null) _active.volume = TargetVolume;
            // …and keep the idle one silent until it is started
            if (_idle != null && !_idle.isPlaying) _idle.volume = 0f;
        }

        private IEnumerator FadeOutStop(float t)
        {
            // The idle source fades too, since a stopped crossfade leaves it playing.
            var start = _active.volume; var idleStart = _idle.volume;
            float e = 0f;
            // With t <= 0 the sources stop immediately.
            while (e < t) { _active.volume = Mathf.Lerp(start, 0f, e / t); _idle.volume = Mathf.Lerp(idleStart, 0f, e / t); e += Time.unscaledDeltaTime; yield return null; }
            _active.volume = 0f; _active.Stop(); _idle.volume = 0f; _idle.Stop();
        }
        
        /// <summary>
        /// The first "Music" group found on the manager's mixer is cached in _musicGroup so later
        /// calls skip the search; with no serialized group, manager or match it returns null.
        /// </summary>
        private AudioMixerGroup ResolveMusicGroup()
        {
            if (_musicGroup != null) return _musicGroup;       // manual override

            var mgr = AudioManager.Instance;
            if (mgr != null && mgr.Mixer != null)
            {
                var groups = mgr.Mixer.FindMatchingGroups("Music"); // we created this path
                if (groups != null && groups.Length > 0)
                {
                    _musicGroup = groups[0]; // cache
                    return _musicGroup;
                }
            }
            // fallback (no routing)
            return _musicGroup;
        }
    }

}
