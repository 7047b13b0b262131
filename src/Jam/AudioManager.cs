using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Jam
{
    /// <summary>
    /// Persistent singleton that owns the mixer, reads the saved volumes and plays sound effects
    /// through the SFX group. Each played clip is offered to the dialogue lines.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class AudioManager : MonoBehaviour
    {
        public const string MasterVolumeKey = "Audio.MasterVolume";
        public const string MusicVolumeKey = "Audio.MusicVolume";
        // Keys written by earlier builds; read once to seed the keys above.
        public const string LegacyMasterVolumeKey = "MasterVolume";
        public const string LegacyMusicVolumeKey = "MusicVolume";

        public static AudioManager Instance { get; private set; }

        public static float SavedMasterVolume => AudioPrefs.GetVolume(MasterVolumeKey, 1f, LegacyMasterVolumeKey);
        public static float SavedMusicVolume => AudioPrefs.GetVolume(MusicVolumeKey, 0.8f, LegacyMusicVolumeKey);

        [SerializeField] private AudioMixer mixer;
        private AudioMixerGroup _sfxGroup;
        private readonly Dictionary<SfxEvent, float> _lastPlayed = new Dictionary<SfxEvent, float>();

        public AudioMixer Mixer => mixer;

        private void Awake()
        {
            if (Instance && Instance != this) { Destroy(gameObject); return; }
            Instance = this; DontDestroyOnLoad(gameObject);

            var groups = mixer != null ? mixer.FindMatchingGroups("SFX") : null;
            if (groups != null && groups.Length > 0) _sfxGroup = groups[0];
        }

        /// <summary>
        /// Plays a 2D sound that lives under the manager, so it outlasts a scene load.
        /// </summary>
        public void Play(SfxEvent sfx)
        {
            var source = Spawn(sfx, transform);
            if (source == null) return;
            source.spatialBlend = 0f;
            source.Play();
        }

        /// <summary>
        /// Plays a 3D sound at local under parent, or at that world position when parent is null.
        /// </summary>
        public void PlayAt(SfxEvent sfx, Transform parent, Vector3 local)
        {
            var source = Spawn(sfx, parent);
            if (source == null) return;
            source.transform.localPosition = local;
            source.spatialBlend = 1f;
            source.Play();
        }

        /// <summary>
        /// Makes a one-shot source that removes itself when its clip ends. Null without a clip or
        /// inside the event's cooldown.
        /// </summary>
        private AudioSource Spawn(SfxEvent sfx, Transform parent)
        {
            if (sfx == null || sfx.clip == null) return null;
            if (_lastPlayed.TryGetValue(sfx, out var last) && Time.time - last < sfx.cooldown) return null;
            _lastPlayed[sfx] = Time.time;

            var go = new GameObject("SFX " + sfx.clip.name);
            go.transform.SetParent(parent, false);
            var source = go.AddComponent<AudioSource>();
            source.clip = sfx.clip;
            source.volume = sfx.volume * SavedMasterVolume;
            source.outputAudioMixerGroup = _sfxGroup;
            Destroy(go, sfx.clip.length);

            // A destroyed manager from an unloaded scene still sits in Instance, so the engine's
            // null check is used rather than ?.
            if (DialogueUIManager.Instance != null) DialogueUIManager.Instance.ShowDialogueForAudio(sfx.clip);
            return source;
        }
    }
}
