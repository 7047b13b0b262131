using UnityEngine;

namespace Jam
{
    /// <summary>
    /// An object the player shoves by walking into it: its Rigidbody gets an impulse at the contact
    /// point along the player's horizontal velocity.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class Bumpable : MonoBehaviour
    {
        [Tooltip("Impulse per m/s of the player's speed")]
        public float pushStrength = 1f;

        private Rigidbody _rb;

        private void Awake()
        {
            _rb = GetComponent<Rigidbody>();
        }

        public void RegisterContact(Transform player, Vector3 point, Vector3 velocity)
        {
            Vector3 push = new Vector3(velocity.x, 0f, velocity.z) * pushStrength;
            _rb.AddForceAtPosition(push, point, ForceMode.Impulse);
        }
    }
}
