using UnityEngine;

namespace Jam
{
    /// <summary>
    /// An extra effect for a special pickup: its sound, played through the AudioManager.
    /// </summary>
    public class PickupEffect_SO : ScriptableObject
    {
        [SerializeField] private SfxEvent sfx;

        public void Play()
        {
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.Play(sfx);
            }
        }
    }
}
