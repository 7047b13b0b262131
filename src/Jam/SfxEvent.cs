using UnityEngine;

namespace Jam
{
    /// <summary>
    /// A sound effect: the clip AudioManager plays and its volume.
    /// </summary>
    public sealed class SfxEvent : ScriptableObject
    {
        public AudioClip clip;
        public float volume = 1f;
    }
}
