using UnityEngine;

namespace Jam
{
    /// <summary>
    /// A sound effect: the clip AudioManager plays, its volume and the cooldown in seconds inside which
    /// a second play of it is skipped (none when zero).
    /// </summary>
    public sealed class SfxEvent : ScriptableObject
    {
        public AudioClip clip;
        public float volume = 1f;
        public float cooldown;
    }
}
