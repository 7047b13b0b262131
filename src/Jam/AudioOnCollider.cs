/*
 * Plays the assigned sound through the shared audio manager when a Player-tagged collider enters
 * this trigger.
 */
using UnityEngine;

namespace Jam
{
    public class AudioOnCollider : MonoBehaviour
    {
        [SerializeField] private SfxEvent sfx;
        
        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player") && sfx != null)
            {
                AudioManager.Instance.Play(sfx);
            }
        }
    }
}
