using UnityEngine;
using PrimeTween;
using Solvador;

namespace Jam
{
    /// <summary>
    /// Spinning, bobbing pickup that drifts toward an approaching player and awards score and combo
    /// on contact.
    /// </summary>
    public class Biscuit : MonoBehaviour
    {
        [Header("Biscuit Settings")]
        public int Value = 1;
        public bool isSpecial;
        public SfxEvent SFX;
        public GameObject particle;
        public PickupEffect_SO pickupEffect;
        
        [Header("Animation Settings")]
        public float rotationSpeed = 90f;
        public float bounceHeight = 0.25f;
        public float bounceDuration = 1f;
        public bool autoStartBounce = true;

        [Header("Magnetism Settings")]
        public float magnetismRange = 2.0f;
        public float magnetismStrength = 1.5f;
        public float minPlayerSpeed = 0.5f;

        private Transform playerTransform;
        private CharacterController playerController;
        private Tween bounceTween;

        GameManager_S _gm => GameManager_S.Instance;
        AudioManager _aud => AudioManager.Instance;
        private ComboManager _combo => ComboManager.Instance;
        
        
        void Start()
        {
            if (autoStartBounce)
            {
                StartIdleBounce();
            }
            
            // Cache player references
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            // The lookup runs once. Without a tagged Player that has a CharacterController,
            // magnetism stays off for this biscuit's lifetime.
            if (player != null)
            {
                playerTransform = player.transform;
                playerController = player.GetComponent<CharacterController>();
            }
        }

        void Update()
        {
            // Rotate around the Y-axis
            transform.Rotate(Vector3.up, rotationSpeed * Time.deltaTime);
            
            // Apply magnetism if player is moving towards the biscuit
            ApplyMagnetism();
        }

        private void ApplyMagnetism()
        {
            if (playerTransform == null || playerController == null) return;
            
            // This points from the player to the biscuit, so its negation pulls the biscuit toward
            // the player.
            Vector3 toBiscuit = transform.position - playerTransform.position;
            float distance = toBiscuit.magnitude;
            
            // Check if within range
            if (distance > magnetismRange || distance < 0.1f) return;
            
            // Check if player is moving
            Vector3 playerVelocity = playerController.velocity;
            // The speed check uses full 3D velocity, including vertical motion.
            if (playerVelocity.magnitude < minPlayerSpeed) return;
            
            // Check if player is moving towards the biscuit (dot product > threshold)
            Vector3 toBiscuitNormalized = new Vector3(toBiscuit.x, 0, toBiscuit.z).normalized;
            // Flattening to XZ keeps jumping or falling out of the direction test.
            Vector3 playerMoveDirection = new Vector3(playerVelocity.x, 0, playerVelocity.z).normalized;
            float dotProduct = Vector3.Dot(playerMoveDirection, toBiscuitNormalized);
            
            // A threshold of 0.3 allows movement up to about 73 degrees off the direct line.
            if (dotProduct < 0.3f) return; // Player isn't moving towards it enough
            
            // Calculate magnetic pull force
            Vector3 pullDirection = -toBiscuit.normalized;
            // Pull speed scales with alignment, e.g. strength 1.5 and dot 0.8 move it 1.2 units
            // per second.
            float pullStrength = magnetismStrength * dotProduct * Time.deltaTime;
            
            // Keep Y movement minimal (don't pull it down/up weirdly)
            pullDirection.y = 0;
            
            // Apply the pull
            transform.position += pullDirection * pullStrength;
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                // The biscuit is destroyed in this same call, so each pickup is counted once.
                _gm.AddScore(Value, isSpecial);
                _combo.AddToCombo(Value);
                _aud.Play(SFX);
                if (pickupEffect != null) pickupEffect.Play();
                Instantiate(particle, transform.position, Quaternion.identity);
                // Destroy the biscuit after collection
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Start the idle bounce animation (up and down, never stops)
        /// </summary>
        public void StartIdleBounce()
        {
            if (bounceTween.isAlive)
            {
                bounceTween.Stop();
            }
            
            // The bounce is based on the current height, so a restart after the biscuit has moved
            // uses the new base.
            float startY = transform.position.y;
            // Loop count -1 with Yoyo bounces up and back forever. The tween drives only Y while
            // magnetism moves only X and Z, so the two don't conflict.
            bounceTween = Tween.PositionY(transform, startY + bounceHeight, bounceDuration, Ease.InOutSine, -1, CycleMode.Yoyo);
        }

        /// <summary>
        /// Stop the idle bounce animation
        /// </summary>
        public void StopIdleBounce()
        {
            if (bounceTween.isAlive)
            {
                bounceTween.Stop();
            }
        }
    }
}
