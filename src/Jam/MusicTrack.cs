using UnityEngine;
using UnityEngine.Audio;

namespace Jam
{
    /// <summary>
    /// A music theme: the clip, its gain and an optional mixer output that MusicPlayer uses
    /// instead of the music group.
    /// </summary>
    public sealed class MusicTrack : ScriptableObject
    {
        public AudioClip track;
        public float volume = 1f;
        public AudioMixerGroup output;
    }
}
