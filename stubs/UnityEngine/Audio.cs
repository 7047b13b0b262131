// Stand-in for UnityEngine's AudioClip and AudioSource and UnityEngine.Audio's AudioMixer and
// AudioMixerGroup: no sound, only names, lengths, volumes, routing and play time.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A blank clip: a name and a length in seconds.</summary>
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Plays its clip in unscaled time until the clip ends, or for ever when looping.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop, ignoreListenerPause, playOnAwake = true;
        public float spatialBlend;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        private bool _playing;
        private float _start;

        private float Elapsed => Time.unscaledTime - _start;

        public bool isPlaying => _playing && clip != null && (loop || Elapsed < clip.length);

        public float time
        {
            get => !isPlaying ? 0f : loop && clip.length > 0f ? Elapsed % clip.length : Elapsed;
            set => _start = Time.unscaledTime - value;
        }

        public void Play() { _playing = true; _start = Time.unscaledTime; }
        public void Stop() => _playing = false;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        internal string path;
    }

    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();

        /// <summary>Host side (a mixer is an asset): a "Master" group and the named groups under it.</summary>
        public AudioMixer(string name, params string[] groups)
        {
            this.name = name;
            _groups.Add(new AudioMixerGroup { name = "Master", path = "Master" });
            foreach (var g in groups) _groups.Add(new AudioMixerGroup { name = g, path = "Master/" + g });
        }

        /// <summary>The groups whose path ("Master/Music") contains subPath.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
            => _groups.Where(g => g.path.Contains(subPath)).ToArray();
    }
}
