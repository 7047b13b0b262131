/*
 * Drives a CharacterController-based dog character once per frame. It reads input from a generated
 * PlayerControls asset and sorts the frame into a PlayerState. From that state it derives a
 * horizontal step plus a vertical velocity, a yaw from turn and look input, and a tilt toward the
 * ground slope, then applies them with a single Move call and a rotation assignment. Fields carry
 * data between frames: currentVelocity measured after Move feeds the next frame's state choice and
 * acceleration, _verticalVelocity accumulates gravity and jump impulses, and _jumpMomentum holds
 * the horizontal velocity captured when a jump starts. Input callbacks subscribed in OnEnable only
 * set flags or start the bark coroutine, and Update reads those flags; after moving, Update
 * regenerates stamina, plays sounds and toggles particles for the current state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Solvador;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Jam {
    /// <summary>
    /// Expects a CharacterController and a Player on the same GameObject, and a GameManager_S
    /// instance whose gameData is populated before Start runs.
    /// </summary>
    public class PlayerController : MonoBehaviour {
        /// <summary>
        /// Fetched in Awake; its Secondary method is called each time a bark goes through.
        /// </summary>
        [Header("Player")] private Player player;

        /// <summary>
        /// Overwritten in Start by the current difficulty's MoveSpeed, and likewise for SprintSpeed
        /// below, whenever gameData is present.
        /// </summary>
        [Tooltip("Move speed of the character in m/s")]
        public float MoveSpeed = 2f;

        [Tooltip("Sprint speed of the character in m/s")]
        public float SprintSpeed = 5.335f;

        /// <summary>
        /// Used two ways: as the lerp rate toward target speed when airborne without preserved jump
        /// momentum, and as the per-second size of the forward nudge added to jump momentum.
        /// </summary>
        [Tooltip("Allow the player to nudge when in the air")]
        public float inAirAcceleration = 0.5f;

        /// <summary>
        /// Lerp rate toward zero speed while airborne on the non-momentum path.
        /// </summary>
        public float inAirDeceleration = 0.1f;
        /// <summary>
        /// Multiplied by Time.deltaTime to form a lerp fraction; at 10 and 60 fps about 0.167 of
        /// the remaining gap to the target speed is closed each frame.
        /// </summary>
        public float groundAcceleration = 10f;
        public float groundDeceleration = 10f;
        /// <summary>
        /// Threshold to begin sprinting; once already in Sprint, any stamina above zero keeps the
        /// sprint going.
        /// </summary>
        public float minStaminaToSprint = 20f;

        /// <summary>
        /// Every entry is ray-cast in GroundedCheck, and the first entry also serves as the ray
        /// origin for slope detection.
        /// </summary>
        [Tooltip("Origin point for the ground check")]
        public Transform[] groundContacts;

        [Tooltip("What layers the character uses as ground")]
        public LayerMask GroundLayers;

        [Tooltip("Allow the camera to rotate when the player is in the air")]
        public bool AllowCameraRotationInAir = true;

        /// <summary>
        /// Multiplied by the horizontal move axis, so a full deflection of 1 at 180 turns the body
        /// 180 degrees per second.
        /// </summary>
        [Tooltip("Speed at which A/D keys turn the player (degrees per second)")]
        public float turnSpeed = 180f;

        [Tooltip("Mouse sensitivity for turning the player (degrees per second)")]
        public float mouseLookSensitivity = 180f;

        /// <summary>
        /// Effective look rate: mouseLookSensitivity scaled by the absolute sensitivity setting
        /// divided by 5, so a setting of 5 gives exactly 180 and 2.5 gives 90.
        /// </summary>
        private float _currentLookSensitivity = 180f;

        /// <summary>
        /// Scales the horizontal part of a hit normal when the character strikes something while
        /// airborne.
        /// </summary>
        [Tooltip("The force of the bounce when we hit a wall or ceiling")]
        public float bounceForce = 0.3f;

        /// <summary>
        /// Added to the horizontal velocity each frame while its squared magnitude exceeds 0.01,
        /// decaying toward zero as it is applied.
        /// </summary>
        private Vector3 _bounceForce = Vector3.zero;

        /// <summary>
        /// Leaves play only while sprinting over the layer named Ground; dust plays while walking
        /// or sprinting.
        /// </summary>
        [Header("FX")] public List<ParticleSystem> leavesFx;
        public List<ParticleSystem> dustFx;

        [Header("Bark Effect")]
        [Tooltip("Reference to the bark effect controller")]
        public BarkLineController BarkEffect;

        [Space(10)] [Tooltip("The height the player can jump")]
        public float JumpHeight = 1.2f;

        /// <summary>
        /// Sits under the square root with JumpHeight, so doubling it raises launch speed by a
        /// factor of about 1.41.
        /// </summary>
        [Tooltip("The speed of the jump")]
        public float jumpSpeed = 2f;

        /// <summary>
        /// Negative value added to _verticalVelocity every frame, scaled by Time.deltaTime.
        /// </summary>
        [Tooltip("The character uses its own gravity value. The engine default is -9.81f")]
        public float Gravity = -15f;

        /// <summary>
        /// Jump refuses once _jumpCount reaches this, and landing resets the count; with 2 the
        /// player gets a ground jump plus one air jump.
        /// </summary>
        public int MaxJumpCount = 2;

        /// <summary>
        /// Compared against the controller's measured vertical velocity from the previous frame,
        /// not against _verticalVelocity.
        /// </summary>
        [Tooltip("The velocity at which we enter the fall state. If the player is falling at a velocity lower than this, they will enter the fall state.")]
        public float freeFallVelocity = -5f;

        /// <summary>
        /// Gravity stops being added once _verticalVelocity is at or below -53.
        /// </summary>
        private float _terminalVelocity = 53.0f;
        /// <summary>
        /// Horizontal velocity captured at jump time; it is cleared when the state leaves InAir or
        /// FreeFall.
        /// </summary>
        private Vector3 _jumpMomentum = Vector3.zero;
        /// <summary>
        /// Re-armed only when the jump button is released, so holding the button after one jump
        /// cannot fire further air jumps on every frame.
        /// </summary>
        private bool _canJump = true;

        /// <summary>
        /// Loaded into _jumpTimeoutDelta on every ground jump and counted down only on grounded
        /// frames; another ground jump needs it at or below zero.
        /// </summary>
        [Space(10)] [Tooltip("Time required to pass before being able to jump again. Set to 0f to instantly jump again")]
        public float JumpTimeout = 0.5f;

        [Tooltip("Time required to pass before entering the fall state. Useful for walking down stairs")]
        public float FallTimeout = 0.15f;

        [Header("Player Grounded")]
        [Tooltip("If the character is grounded or not. Not part of the CharacterController built in grounded check")]
        public bool Grounded = true;

        /// <summary>
        /// Previous frame's grounded result; a false-to-true change marks a landing.
        /// </summary>
        public bool _wasGrounded = true;

        [Tooltip("The radius of the grounded check. Should match the radius of the CharacterController")]
        public float GroundedRadius = 0.28f;

        [Header("Slope Alignment")]
        [Tooltip("Enable tilting the character to match ground slope when grounded")]
        public bool alignToSlope = true;

        /// <summary>
        /// On a 45-degree slope with the default 30, the tilt factor is 30/45, about 0.67, so the
        /// body tilts 30 degrees; slopes of 30 degrees or less are matched fully.
        /// </summary>
        [Tooltip("Maximum tilt angle in degrees relative to world up")]
        public float maxSlopeTilt = 30f;

        /// <summary>
        /// Multiplied by Time.deltaTime as a slerp fraction; at 10 and 60 fps about a sixth of the
        /// remaining angle is closed each frame.
        /// </summary>
        [Tooltip("How quickly tilt aligns to ground normal")]
        public float slopeAlignSpeed = 10f;

        /// <summary>
        /// Floored at 0.25 when used.
        /// </summary>
        [Tooltip("Raycast distance for slope detection from ground contact")]
        public float slopeRayDistance = 1.5f;

        /// <summary>
        /// Carried between frames so the tilt eases in rather than snapping to each new surface.
        /// </summary>
        private Vector3 _smoothedGroundNormal = Vector3.up;

        [Header("Debugging")]
        [SerializeField]
        private bool debuggingOn = false;
        [SerializeField]
        private bool staminaDebuggingOn = false;

        /// <summary>
        /// Of these flags, disableRefreshStamina is checked in Update to skip stamina regeneration.
        /// </summary>
        [SerializeField] 
        private bool disableMove = false, disableJumpAndGravity = false, disableSlopeAlignment = false, 
            disableGroundedCheck = false, disableRefreshStamina = false;

        private PlayerControls playerControls;
        /// <summary>
        /// Parameter names hashed once so animator calls avoid string lookups every frame.
        /// </summary>
        private static readonly int AnimIDGrounded = Animator.StringToHash("Grounded");
        private static readonly int AnimIDMovement = Animator.StringToHash("Movement");
        private static readonly int AnimIDRotation = Animator.StringToHash("Rotation");
        private static readonly int AnimIDJump = Animator.StringToHash("Jump");
        private static readonly int AnimIDBark = Animator.StringToHash("Bark");
        [SerializeField] private Animator animator;
        /// <summary>
        /// Set once in Awake from the serialized animator reference.
        /// </summary>
        private bool _hasAnimator;

        // player
        private float _speed;
        /// <summary>
        /// Written as a side effect of every GetMoveInput call; CalculateMovement reads the value
        /// left by the most recent call.
        /// </summary>
        private float _inputMagnitude;
        private float _targetRotation;
        private float _rotationVelocity;
        /// <summary>
        /// Assigned in Start from this GameObject's CharacterController.
        /// </summary>
        public CharacterController _controller;
        /// <summary>
        /// Upward speed in m/s: integrated with Gravity in Update, set directly by Jump, held at -2
        /// while grounded and zeroed by near-horizontal hits in the air.
        /// </summary>
        private float _verticalVelocity;

        // Track bark animation state
        private bool isBarkAnimationPlaying;
        /// <summary>
        /// Handle to the running bark tracker, cleared when it finishes.
        /// </summary>
        private Coroutine barkCoroutine;

        /// <summary>
        /// Counts down only while grounded; a ground jump requires it at or below zero.
        /// </summary>
        private float _jumpTimeoutDelta;
        private float _fallTimeoutDelta;

        public Vector2 dustFxWalkRate = new Vector2(5, 15);
        public Vector2 dustFxSprintRate = new Vector2(15, 35);

        private Transform _mainCamera;

        // Free cam integration
        private bool isSprinting;
        /// <summary>
        /// Accumulated in degrees without wrapping, seeded from the transform in Start.
        /// </summary>
        private float _yawAngle; // Stores the player's yaw angle
        private bool _preserveJumpMomentum = false; // When true, don't override jump velocity based on input
        private Vector3 _originalPosition;
        /// <summary>
        /// Number of jumps since the last landing, compared with MaxJumpCount.
        /// </summary>
        private int _jumpCount;
        /// <summary>
        /// When true, look input is not added to the yaw.
        /// </summary>
        private bool _isFreeCamActive = false;

        private GameManager_S gameManager;
        private GameData_SO gameData;
        /// <summary>
        /// Minimum seconds between stamina regeneration calls, taken from the current difficulty.
        /// </summary>
        private float staminaRefreshInterval;
        /// <summary>
        /// Base footstep interval in seconds, divided by the movement ratio; a full sprint ratio of
        /// 2 gives one step every 0.25 s.
        /// </summary>
        [SerializeField] private float footstepFrequency = 0.5f;
        [SerializeField] private string tagForPath = "Path";
        /// <summary>
        /// Starts far in the past so the first eligible frame can regenerate stamina immediately,
        /// as long as the interval is shorter than the elapsed gap.
        /// </summary>
        private float staminaRefreshLastTick = -15f;
        private FullScreenFX fullScreenFX;

        /// <summary>
        /// Controller velocity measured after the last Move; read on the next frame for state
        /// choice, acceleration and jump momentum.
        /// </summary>
        private Vector3 currentVelocity;
        /// <summary>
        /// Intended step divided by Time.deltaTime, computed before Move so collision callbacks
        /// raised during that Move can see this frame's velocity.
        /// </summary>
        private Vector3 _frameVelocity;

        /// <summary>
        /// Fraction of max stamina: at the default 0.1, panting plays while stamina is at or below
        /// 10 percent.
        /// </summary>
        [SerializeField] private float staminaRatioDogPantingTrigger = 0.1f;
        [SerializeField] private float treeCollisionVelocityThreshold = 2f;
        private float treeCollisionCooldown = 0.5f;
        /// <summary>
        /// Falling velocities are negative, so a landing must arrive at -3 m/s or faster to play
        /// the sound.
        /// </summary>
        [SerializeField] private float landingSoundVelocityThreshold = -3f; // Speed at which we will play the landing sound upon landing
        /// <summary>
        /// Starts in the past so the 3-second cooldown does not block the first full-regeneration
        /// sound.
        /// </summary>
        private float lastStaminaRegenTime = -10f;
        private float staminaSfxCooldown = 3f; // Cooldown in seconds
        /// <summary>
        /// Starting as full means the regeneration sound does not play on the first frame.
        /// </summary>
        private bool wasStaminaFull = true;

        [SerializeField]
        private PlayerState state = PlayerState.Idle;

        [Header("SFX")]
        [SerializeField]
        private SfxEvent barkSfx;
        [SerializeField]
        private SfxEvent landingSfx;
        [SerializeField]
        private SfxEvent jumpSfx;
        [SerializeField] private SfxEvent footstepsOnGrassSfx;
        [SerializeField] private SfxEvent footstepsOnConcreteSfx;
        [SerializeField]
        private Transform feetTransform;
        [SerializeField]
        private SfxEvent dogPantingSfx;
        [SerializeField]
        private SfxEvent treeCollisionSfx;
        private float lastTreeCollisionTime = 0f;
        [SerializeField] 
        private SfxEvent staminaFullyRegenSfx; // Sound to play when stamina is fully regenerated

        /// <summary>
        /// Requested by ResetPosition and consumed on the next Update.
        /// </summary>
        private bool resetPosition = false;
        /// <summary>
        /// earlyTimer grows each frame until it reaches timeLimit; barking is refused until then,
        /// so the first second after spawn is blocked.
        /// </summary>
        float timeLimit = 1f;
        float earlyTimer = 0f;
        float footstepTimer;
        /// <summary>
        /// Set by the Enter action and cleared by CheckActions once the poo animation finishes;
        /// while set, Update does nothing else.
        /// </summary>
        private bool pooping;

        /// <summary>
        /// Unity runs Awake before OnEnable on the same component, so playerControls exists by the
        /// time EnableControls subscribes; a camera tagged MainCamera must exist here.
        /// </summary>
        private void Awake() {
            playerControls = new PlayerControls();

            _mainCamera = Camera.main.transform;
            player = GetComponent<Player>();
            _hasAnimator = animator != null;
        }

        private void Start() {
            // Spawn point that ResetPosition later returns the character to.
            _originalPosition = transform.position;
            _yawAngle = transform.eulerAngles.y;
            _controller = GetComponent<CharacterController>();
            gameManager = GameManager_S.Instance;
            gameData = gameManager.gameData;
            fullScreenFX = gameManager.fullScreenFX;
            staminaRefreshInterval = gameData.currentDifficulty.staminaRegenerationInterval;
        
            // Difficulty values replace the inspector speeds.
            if (gameData != null) {
                // Load speeds based on difficulty
                this.MoveSpeed = gameData.currentDifficulty.MoveSpeed;
                this.SprintSpeed = gameData.currentDifficulty.SprintSpeed;
            }

            // Find bark effect if not assigned
            if (BarkEffect == null) {
                BarkEffect = GetComponent<BarkLineController>();
            }
        }

        /// <summary>
        /// The order of steps matters: the action lock and position reset can end the frame early;
        /// grounding is resolved before state evaluation; gravity and jump velocity are settled
        /// before the step is built; and stamina, sound and particles run last against the state
        /// chosen this frame.
        /// </summary>
        void Update() {
            if (earlyTimer < timeLimit)
            {
                earlyTimer += Time.deltaTime;
            }
            // While the poo animation runs, the whole frame is skipped, including gravity and
            // movement.
            if (CheckActions())
            {
                return;
            }

            if (resetPosition)
            {
                // Moves through the controller by the offset back to the spawn point, rather than
                // setting the transform, and spends the entire frame on that move.
                _controller.Move(_originalPosition - transform.position);
                resetPosition = false;
                return;
            }

            var wasGrounded = _wasGrounded;
            Grounded = GroundedCheck();
            // Landing is handled before the grounded clamp below, so HandleLanding still sees the
            // last airborne fall speed.
            if (!wasGrounded && Grounded) {
                _jumpCount = 0;
                HandleLanding();
            }

            _wasGrounded = Grounded;
            //Set animator's grounded value to the current ground check state.
            if (_hasAnimator) animator.SetBool(AnimIDGrounded, Grounded);

            // May trigger a ground jump through OnStateEntered; the clamp below only replaces
            // negative values, so the upward jump velocity survives.
            EvaluateState();

            // Air jump: not grounded, button released since the last jump, and held now; Jump
            // itself enforces MaxJumpCount.
            if (!Grounded && _canJump && IsJumping()) {
                _canJump = false;
                Jump();
            }

            //If the player is grounded, reset the fallTimeout timer and zero the vertical velocity
            if (Grounded) {
                _fallTimeoutDelta = FallTimeout;

                //Stop velocity dropping infinitely when grounded
                if (_verticalVelocity < 0.0f) {
                    // A small constant downward push keeps the controller pressed against the
                    // ground instead of letting speed build without limit.
                    _verticalVelocity = -2f;
                }

                //Jump timeout
                if (_jumpTimeoutDelta >= 0.0f) {
                    _jumpTimeoutDelta -= Time.deltaTime;
                }
            }

            //apply gravity over time if under terminal velocity
            if (_verticalVelocity > -_terminalVelocity) {
                // Also runs on grounded frames, so the grounded step is about (-2 - 15 * dt) * dt
                // downward.
                _verticalVelocity += Gravity * Time.deltaTime;
            }

            Vector3 moveStep = CalculateMovement();
            _frameVelocity = Time.deltaTime > 0.0f ? moveStep / Time.deltaTime : Vector3.zero;

            // Calculate rotation
            Quaternion yawRotation = CalculateYaw();
            Quaternion pitchRollRotation = CalculatePitchAndRoll(yawRotation);
            // Yaw is applied first, then the tilt delta computed relative to that yaw, so their
            // product equals the slope-aligned rotation.
            Quaternion targetRotation = yawRotation * pitchRollRotation;

            // Collision callbacks in OnControllerColliderHit fire during this call and can change
            // _bounceForce and _verticalVelocity for the next frame.
            _controller.Move(moveStep);
            currentVelocity = _controller.velocity;
            transform.rotation = targetRotation;
          
            if (!disableRefreshStamina) RefreshStamina();

            HandleSFX();
            HandleVFX();
        }

        /// <summary>
        /// Returns true to skip the rest of Update while the poo animation plays; once it ends, the
        /// animator goes back to Locomotion and the frame proceeds normally.
        /// </summary>
        private bool CheckActions()
        {
            // If pooping, don't allow other actions
            if (pooping)
            {
                var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                // A normalizedTime of 1 or more means the clip has played through at least once on
                // base layer 0.
                if (stateInfo.normalizedTime >= 1.0f && stateInfo.IsName("9_Standing_Poo"))
                {
                    animator.Play("Locomotion", 0);
                    pooping = false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Plays the full-stamina sound on the transition from not-full to full, at most once per
        /// staminaSfxCooldown seconds, and plays panting when stamina is low.
        /// </summary>
        private void HandleSFX()
        {
            // Stamina
            bool isStaminaFull = gameData.Stamina >= gameData.maxStamina;

            // Play sound when stamina becomes fully regenerated
            if (isStaminaFull && !wasStaminaFull && Time.time - lastStaminaRegenTime > staminaSfxCooldown)
            {
                if (staminaFullyRegenSfx != null)
                {
                    AudioManager.Instance.PlayAt(staminaFullyRegenSfx, transform, Vector3.zero);
                    lastStaminaRegenTime = Time.time;

                    if (debuggingOn) {
                        Debug.Log("Stamina fully regenerated sound played");
                    }
                }
            }

            // Updated even when the sound was held back by its cooldown, so a full state reached
            // during the cooldown does not play later.
            wasStaminaFull = isStaminaFull;

            // Checked every frame with no cooldown of its own. With maxStamina zero, the division
            // does not give a usable ratio.
            // The panting event's cooldown spaces the plays.
            if (gameData.Stamina/ gameData.maxStamina <= staminaRatioDogPantingTrigger)
            {
                AudioManager.Instance.PlayAt(dogPantingSfx, transform, Vector3.zero);
            }
        }

        /// <summary>
        /// Runs on the landing frame before the grounded clamp; a fall arriving at -8 m/s passes
        /// the default -3 threshold and plays the sound.
        /// </summary>
        private void HandleLanding()
        {
            // Play landing sound if falling at significant velocity
            if (_verticalVelocity <= landingSoundVelocityThreshold && landingSfx != null)
            {
                AudioManager.Instance.PlayAt(landingSfx, transform, Vector3.zero);
                if (debuggingOn) {
                    Debug.Log($"Landing sound played - Fall velocity: {_verticalVelocity}");
                }
            }
        }

        /// <summary>
        /// movementSetting is the animator ratio from CalculateMovement; a zero ratio returns early
        /// so the timer does not build up while standing still.
        /// </summary>
        private void DoFootsteps(float movementSetting)
        {
            if (movementSetting == 0) return;

            if (state == PlayerState.Sprint || state == PlayerState.Walk)
            {
                footstepTimer += Time.deltaTime;
                // Interval equals footstepFrequency divided by the ratio: a walk at ratio 1 steps
                // every 0.5 s, a full sprint at ratio 2 every 0.25 s.
                if (footstepTimer >= footstepFrequency / movementSetting)
                {
                    // Check if on concrete path
                    if (Physics.Raycast(
                            feetTransform.position,         
                            Vector3.down,
                            out var hit,
                            1f,
                            GroundLayers,
                            QueryTriggerInteraction.Ignore)
                        && hit.collider.tag == tagForPath)
                    {
                        AudioManager.Instance.PlayAt(footstepsOnConcreteSfx, transform, Vector3.zero);
                    }
                    else
                    {
                        AudioManager.Instance.PlayAt(footstepsOnGrassSfx, transform, Vector3.zero);
                    }

                    // Reset to zero, so any overshoot past the interval is discarded.
                    footstepTimer =  0;
                }
            }
        }

        /// <summary>
        /// Subscriptions made here are removed in OnDisable with the same handlers, so re-enabling
        /// does not stack duplicate callbacks.
        /// </summary>
        private void OnEnable()
        {
            EnableControls();
            // Subscribe to input sensitivity changes
            if (InputManager.Instance != null) {
                InputManager.Instance.onInputSensitivityChanged += OnInputSensitivityChanged;
                InitializeSensitivity();
            }
        }

        private void OnDisable()
        {
            DisableControls();
            // Unsubscribe from input sensitivity changes
            if (InputManager.Instance != null) {
                InputManager.Instance.onInputSensitivityChanged -= OnInputSensitivityChanged;
            }
        }

        private void OnInputSensitivityChanged(Vector2 sensitivity) {
            // Only the x component is used, and its absolute value, so a negative setting does not
            // invert turning.
            _currentLookSensitivity = mouseLookSensitivity * (Mathf.Abs(sensitivity.x) / 5f);
        }

        private void InitializeSensitivity() {
            if (InputManager.Instance == null) return;

            // Picks the sensitivity for whichever device type is active when the component is
            // enabled; later changes arrive through the event.
            float sensitivity = InputManager.Instance.currentInputType == InputDeviceType.KeyboardMouse 
                ? InputManager.Instance.MouseXAxisSensitivity 
                : InputManager.Instance.GamepadXAxisSensitivity;
            _currentLookSensitivity = mouseLookSensitivity * (Mathf.Abs(sensitivity) / 5f);
        }

        /// <summary>
        /// Primary is bound to both Primary.started and Bark.performed, so either input produces a
        /// bark; Jump is bound on cancel, meaning release, to re-arm air jumps.
        /// </summary>
        void EnableControls()
        {
            playerControls.Enable();

            playerControls.Player.Primary.started += Primary;
            playerControls.Player.Primary.canceled += PrimaryPerformed;
            playerControls.Player.Secondary.started += Secondary;
            playerControls.Player.Third.started += ThirdStarted;
            playerControls.Player.Third.canceled += ThirdReleased;
            playerControls.Player.Interact.started += InteractionStarted;
            playerControls.Player.Interact.canceled += InteractionCancelled;
            playerControls.Player.Save.performed += SavePressed;
            playerControls.Player.Load.performed += LoadPressed;
            playerControls.Player.Reload_Loot.performed += Reload;
            playerControls.Player.Enter.performed += Enter;
            playerControls.Player.Next.performed += Next;
            playerControls.Player.Escape.performed += Escape;
            playerControls.Player.Jump.canceled += JumpPerformed;

            // Bark using Primary or Secondary
            playerControls.Player.Bark.performed += Primary;
        }

        void DisableControls()
        {
            playerControls.Disable();

            playerControls.Player.Primary.started -= Primary;
            playerControls.Player.Primary.canceled -= PrimaryPerformed;
            playerControls.Player.Secondary.started -= Secondary;
            playerControls.Player.Third.started -= ThirdStarted;
            playerControls.Player.Third.canceled -= ThirdReleased;
            playerControls.Player.Interact.started -= InteractionStarted;
            playerControls.Player.Interact.canceled -= InteractionCancelled;
            playerControls.Player.Save.performed -= SavePressed;
            playerControls.Player.Load.performed -= LoadPressed;
            playerControls.Player.Reload_Loot.performed -= Reload;
            playerControls.Player.Enter.performed -= Enter;
            playerControls.Player.Next.performed -= Next;
            playerControls.Player.Escape.performed -= Escape;
            playerControls.Player.Jump.canceled -= JumpPerformed;
            playerControls.Player.Bark.performed -= Primary;
        }

        /// <summary>
        /// Starts the poo animation directly and sets the flag that makes CheckActions freeze
        /// Update; repeated presses while it runs are ignored.
        /// </summary>
        private void Enter(InputAction.CallbackContext context)
        {
            if (pooping)
            {
                return;
            }

            pooping = true;
            Debug.Log("Enter");
            animator.Play("9_Standing_Poo");
        }

        private void Escape(InputAction.CallbackContext context)
        {
           
        }

        /// <summary>
        /// Refuses a bark during the first second, while a previous bark is still tracked, or while
        /// paused; otherwise it calls player.Secondary, fires the animator trigger and sound, and
        /// starts the tracker.
        /// </summary>
        private void Primary(InputAction.CallbackContext context)
        {
            Debug.Log($"[Bark] Primary called. isBarkAnimationPlaying: {isBarkAnimationPlaying}");

            if (earlyTimer < timeLimit) {
                Debug.Log($"[Bark] Blocked - earlyTimer ({earlyTimer}) < timeLimit ({timeLimit})");
                return;
            }

            // Prevent spam clicking
            if (isBarkAnimationPlaying)
            {
                Debug.Log("[Bark] Blocked - Animation already playing");
                return;
            }

            if (PauseManager.Instance != null && PauseManager.Instance.Paused)
            {
                Debug.Log("[Bark] Blocked - Game paused");
                return;
            }

            Debug.Log("[Bark] Triggering bark!");
            player.Secondary();
            animator.SetTrigger("Bark");
            AudioManager.Instance.PlayAt(barkSfx, transform, Vector3.zero);

            // Wait for animation to finish before allowing next bark
            if (barkCoroutine != null)
            {
                Debug.Log("[Bark] Stopping previous bark coroutine");
                StopCoroutine(barkCoroutine);
            }
            barkCoroutine = StartCoroutine(TrackBarkAnimation());
        }

        /// <summary>
        /// Polls base layer 0 once per frame until the bark state reports completion or a frame
        /// limit is hit, then clears the flag that Primary checks.
        /// </summary>
        private IEnumerator TrackBarkAnimation()
        {
            Debug.Log("[Bark] TrackBarkAnimation started");
            isBarkAnimationPlaying = true;

            // Small delay to ensure trigger has been processed
            yield return null;

            int frameCount = 0;
            // Now wait for the bark animation to complete
            while (true)
            {
                var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                frameCount++;

                if (frameCount % 10 == 0)  // Log every 10 frames
                {
                    Debug.Log($"[Bark] Frame {frameCount} - Current state: {stateInfo.shortNameHash}, IsName check: {stateInfo.IsName("_POLYGON_Dog_Action_Standing_Bark")}, normalizedTime: {stateInfo.normalizedTime}");
                }

                // Check if bark animation is active and has finished (normalizedTime >= 1.0)
                if (stateInfo.IsName("_POLYGON_Dog_Action_Standing_Bark") && stateInfo.normalizedTime >= 1.0f)
                {
                    Debug.Log($"[Bark] Animation complete at frame {frameCount}! normalizedTime: {stateInfo.normalizedTime}");
                    break;
                }

                // The limit counts frames, so it corresponds to 5 seconds at 60 fps and 10 seconds
                // at 30 fps.
                if (frameCount > 300)  // Timeout after 5 seconds
                {
                    Debug.LogWarning("[Bark] Animation tracking timed out after 5 seconds!");
                    break;
                }

                yield return null;
            }

            Debug.Log("[Bark] TrackBarkAnimation ended - resetting flag");
            // Animation complete, allow next bark
            isBarkAnimationPlaying = false;
            barkCoroutine = null;
        }

        /// <summary>
        /// Bound to the jump button's release, which re-arms air jumping.
        /// </summary>
        private void JumpPerformed(InputAction.CallbackContext context)
        {
            _canJump = true;
        }

        private void PrimaryPerformed(InputAction.CallbackContext context)
        {
        }

        private void Secondary(InputAction.CallbackContext context)
        {
        }

        private void ThirdStarted(InputAction.CallbackContext context)
        {
        }

        private void ThirdReleased(InputAction.CallbackContext context)
        {
        }

        private void Reload(InputAction.CallbackContext context)
        {
        }

        private void InteractionStarted(InputAction.CallbackContext context)
        {
        }

        private void InteractionCancelled(InputAction.CallbackContext context)
        {
        }

        private void SavePressed(InputAction.CallbackContext context)
        {
        }

        private void LoadPressed(InputAction.CallbackContext context)
        {
        }

        private void Next(InputAction.CallbackContext context)
        {
        }

        /// <summary>
        /// Deferred to the next Update so the move goes through the CharacterController.
        /// </summary>
        public void ResetPosition()
        {
            resetPosition = true;
        }

        /// <summary>
        /// Returns true at the first contact whose downward ray hits ground; an empty contact array
        /// yields false.
        /// </summary>
        private bool GroundedCheck()
        {
            bool grounded = false;
            foreach (var contact in groundContacts)
            {
                // Raycast from forward feet position
                grounded = Physics.Raycast(
                    contact.position + Vector3.up * 0.1f,
                    Vector3.down,
                    maxDistance: GroundedRadius,
                    layerMask: GroundLayers,
                    queryTriggerInteraction: QueryTriggerInteraction.Ignore
                );
                Debug.DrawRay(contact.position, Vector3.down * GroundedRadius, Color.red);
                if (grounded) {
                    return true;
                }
            }

            return grounded;
        }

        /// <summary>
        /// Forward and backward actions, when either is above 0.01, replace the y axis: forward 1
        /// with backward 0 gives y = 1, and both held gives y = 0; x comes from Move unchanged.
        /// </summary>
        private Vector2 GetMoveInput() {
            Vector2 moveInput = playerControls.Player.Move.ReadValue<Vector2>();

            // Check keyboard fallback inputs
            float forwardValue = playerControls.Player.Forward.ReadValue<float>();
            float backwardValue = playerControls.Player.Backward.ReadValue<float>();

            // If forward/backward inputs are pressed, use them instead
            if (forwardValue > 0.01f || backwardValue > 0.01f) {
                moveInput.y = forwardValue - backwardValue;
            }

            // Update input magnitude for gradual acceleration
            _inputMagnitude = moveInput.magnitude;

            return moveInput;
        }

        /// <summary>
        /// Reports whether the button is held now, not whether it was just pressed.
        /// </summary>
        private bool IsJumping()
        {
            return playerControls.Player.Jump.IsPressed();
        }

        /// <summary>
        /// Manages sprint visual effects with state tracking to prevent repeated calls
        /// </summary>
        private void SetSprintingFX(bool sprinting)
        {
            // Only update FX if the sprint state has actually changed
            if (sprinting == isSprinting)
            {
                return;
            }

            isSprinting = sprinting;

            // The sprint flag above still updates when fullScreenFX is missing, so stamina
            // regeneration stays correct either way.
            if (fullScreenFX != null)
            {
                if (sprinting)
                {
                    fullScreenFX.RampUp();
                }
                else
                {
                    fullScreenFX.RampDown();
                }
            }
        }

        /// <summary>
        /// Checks run in priority order: fast fall, airborne, ground jump, moving, idle; the exit
        /// and enter hooks run only when the state actually changes.
        /// </summary>
        void EvaluateState()
        {
            PlayerState newState;

            Vector2 moveInput = GetMoveInput();
            bool moveKeyPressed = moveInput.sqrMagnitude > 0.0001f;

            // Uses velocity measured on the previous frame, so free fall begins one frame after
            // the speed passes freeFallVelocity.
            if (!Grounded && currentVelocity.y < freeFallVelocity) {
                newState = PlayerState.FreeFall;
            }
            else if (!Grounded)
            {
                newState = PlayerState.InAir;
            }
            else if (IsJumping() && _jumpTimeoutDelta <= 0f) {
                newState = PlayerState.Jump;
                // Clearing _canJump stops the same held press from also firing an air jump on the
                // next airborne frame.
                _canJump = false;
            }
            else if (moveKeyPressed)
            {
                bool wantsSprint = false;

                // Sprint if sprint key is held, holding forward (W key / left stick up),
                // and we have enough stamina (with hysteresis to prevent state oscillation)
                if (playerControls.Player.Sprint.IsPressed() && moveInput.y > 0f) {
                    // Use different thresholds based on current state to prevent oscillation
                    // If starting to sprint, need minimum stamina; if already sprinting, just need some stamina
                    if (gameData.Stamina > minStaminaToSprint) {
                        wantsSprint = true;
                    }
                    else if (gameData.Stamina > 0f && state == PlayerState.Sprint) {
                        // Already sprinting, allow it with lower stamina
                        wantsSprint = true;
                    }
                }

                newState = wantsSprint ? PlayerState.Sprint : PlayerState.Walk;
            }
            else {
                newState = PlayerState.Idle;
            }

            if (newState != state)
            {
                OnStateExited(state);
                state = newState;
                OnStateEntered(state);

            }
        }

        /// <summary>
        /// Does nothing once the jump count reaches MaxJumpCount; otherwise it stores the current
        /// horizontal velocity as momentum and replaces the vertical velocity with the launch
        /// speed.
        /// </summary>
        void Jump()
        {
            // Check if we've exceeded max jumps
            if (_jumpCount >= MaxJumpCount) {
                return;
            }

            // Preserve horizontal momentum when jumping
            Vector3 velocity = currentVelocity;
            Vector3 preservedMomentum = new Vector3(velocity.x, 0, velocity.z);
            _jumpMomentum = preservedMomentum;
            _preserveJumpMomentum = true;

            //We must clear the vertical velocity to get the jump height we expect
            _verticalVelocity = Mathf.Sqrt(JumpHeight * -2f * Gravity * jumpSpeed);
            _jumpCount++;
        }

        /// <summary>
        /// Entering Jump performs the ground jump, fires its animation and sound, and restarts the
        /// jump timeout; entering Sprint ramps the screen effect up.
        /// </summary>
        private void OnStateEntered(PlayerState newState)
        {
            switch (newState)
            {
                case PlayerState.Sprint:
                    SetSprintingFX(true);
                    break;
                case PlayerState.Jump:
                    Jump();
                    if (_hasAnimator) animator.SetTrigger(AnimIDJump);
                    if (jumpSfx != null) AudioManager.Instance.PlayAt(jumpSfx, null, Vector3.zero);
                    _jumpTimeoutDelta = JumpTimeout;
                    break;
                case PlayerState.InAir:
                case PlayerState.FreeFall:
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Leaving InAir or FreeFall, which happens on landing, drops the stored jump momentum;
        /// Jump moving on to InAir keeps it.
        /// </summary>
        private void OnStateExited(PlayerState oldState)
        {
            switch (oldState)
            {
                case PlayerState.Sprint:
                    SetSprintingFX(false);
                    break;
                case PlayerState.Jump:
                    animator.ResetTrigger(AnimIDJump);
                    break;
                case PlayerState.InAir:
                case PlayerState.FreeFall:
                    _preserveJumpMomentum = false;
                    _jumpMomentum = Vector3.zero;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Adds turn input and, unless free cam is active, look input to the accumulated yaw; x = 1
        /// at 180 degrees per second and dt 0.016 adds about 2.88 degrees.
        /// </summary>
        private Quaternion CalculateYaw()
        {
            // Get normalized move input
            Vector2 moveInput = GetMoveInput();

            // Handle horizontal input for rotation (A/D keys)
            if (Mathf.Abs(moveInput.x) > 0.01f)
            {
                _yawAngle += moveInput.x * turnSpeed * Time.deltaTime;
            }

            // Apply mouse look rotation only if free cam is disabled (free cam has its own rotation)
            if (!_isFreeCamActive)
            {
                Vector2 lookInput = playerControls.Player.Look.ReadValue<Vector2>();
                if (Mathf.Abs(lookInput.x) > 0.01f)
                {
                    _yawAngle += lookInput.x * _currentLookSensitivity * Time.deltaTime;
                }
            }

            // Create rotation - no roll or pitch needed for now
            return Quaternion.Euler(0f, _yawAngle, 0f);
        }

        /// <summary>
        /// Raised by the CharacterController during Move; the first matching case wins, so
        /// walkable, bumpable and tree objects never produce the airborne bounce.
        /// </summary>
        void OnControllerColliderHit(ControllerColliderHit hit)
        {
            if (hit.gameObject.TryGetComponent<WalkableObject>(out var walkableObject))
            {
                walkableObject.RegisterContact(transform, hit.point);
            }
            else if (hit.gameObject.TryGetComponent<Bumpable>(out var bumpable))
            {
                bumpable.RegisterContact(transform, hit.point, _frameVelocity);
            }
            else if (IsTreeCollision(hit.gameObject))
            {
                PlayTreeCollisionSound(_frameVelocity);
            }

            // If grounded, no horizontal bounce should be necessary
            else if (!Grounded)
            {
                // Only the horizontal part of the normal pushes back, so the bounce cannot launch
                // the character upward.
                Vector3 bounceDirection = new Vector3(hit.normal.x, 0, hit.normal.z);
                _bounceForce = bounceDirection * bounceForce;

                // Stop upward velocity when hitting ceiling
                if (Mathf.Abs(hit.normal.y) > 0.7f) {
                    _verticalVelocity = 0;
                }

                if (debuggingOn)
                {
                    Debug.Log("Bounce Force: " + _bounceForce);
                }
            }
        }

        private bool IsTreeCollision(GameObject hitObject)
        {
            // Case-insensitive substring match on the object's name.
            return hitObject.name.ToLower().Contains("tree");
        }

        /// <summary>
        /// Plays only when the impact speed reaches the threshold and at least 0.5 seconds have
        /// passed since the last tree sound.
        /// </summary>
        private void PlayTreeCollisionSound(Vector3 impactVelocity)
        {
            // Calculate impact speed
            float impactSpeed = impactVelocity.magnitude;

            // Only play sound if impact is significant
            if (impactSpeed < treeCollisionVelocityThreshold)
            {
                return;
            }

            // Check if cooldown has elapsed
            if (Time.time - lastTreeCollisionTime < treeCollisionCooldown)
            {
                return;
            }

            // Play tree collision sound at character position
            if (treeCollisionSfx != null)
            {
                // Normalize volume based on impact speed (clamped between 0 and 1)
                float normalizedVolume = Mathf.Clamp01(impactSpeed / SprintSpeed);

                AudioManager.Instance.PlayAt(treeCollisionSfx, transform, Vector3.zero);
                lastTreeCollisionTime = Time.time;

                if (debuggingOn)
                {
                    Debug.Log($"Tree collision sound played - Impact speed: {impactSpeed:F2}, Volume: {normalizedVolume:F2}");
                }
            }
        }

        /// <summary>
        /// Airborne with preserved momentum, the step is the stored jump momentum plus a small
        /// forward nudge; otherwise speed is lerped toward a state-based target, and the resulting
        /// speed also drives the animator ratio and footsteps.
        /// </summary>
        private Vector3 CalculateMovement() {
            Vector2 moveMotion = new Vector2(currentVelocity.x, currentVelocity.z);
            // The animator's Movement value from the previous frame; zero or negative means the
            // last motion was backward or stopped, which allows backward input to accelerate.
            bool hasBackwardMotion = animator.GetFloat(AnimIDMovement) <= 0;
            float lateralVelocity = moveMotion.magnitude;

            if (_preserveJumpMomentum) {
                if (state == PlayerState.Jump || state == PlayerState.InAir || state == PlayerState.FreeFall) {
                    Vector2 airMoveInput = GetMoveInput();

                    Vector3 vectorDir;

                    if (airMoveInput.sqrMagnitude > 0.0001f) {
                        Vector3 yawForward = transform.forward;
                        yawForward.y = 0;
                        yawForward.Normalize();

                        // Only the forward axis nudges in the air; sideways input turns the body
                        // through CalculateYaw instead.
                        Vector3 moveDir = yawForward * airMoveInput.y;
                        Vector3 airMoveDirection = moveDir.normalized;
                        const float advanceBlendFactor = 0.3f;

                        Vector3 momentumAdvance = airMoveDirection * (inAirAcceleration * Time.deltaTime);

                        // The result is not written back to _jumpMomentum, so the nudge applies
                        // only to this frame: 0.5 * 0.02 * 0.3 adds 0.003 m/s in the input
                        // direction.
                        vectorDir = Vector3.Lerp(_jumpMomentum, _jumpMomentum + momentumAdvance, advanceBlendFactor);
                    }
                    else {
                        vectorDir = _jumpMomentum;
                    }

                    float moveSpeed = vectorDir.magnitude;
                    if (_hasAnimator) {
                        // Share with animator
                        float airMovement = moveSpeed / SprintSpeed;
                        animator.SetFloat(AnimIDMovement, airMovement, 0f, Time.deltaTime);
                    }

                    return ApplyBounceAndVertical(vectorDir);
                }
            }

            // Also reached when airborne without preserved momentum, such as after walking off a
            // ledge, and in that case the air rates apply.
            float targetMoveSpeed = MoveSpeed;
            float speedSetting = 1f;
            float acceleration = Grounded ? groundAcceleration : inAirAcceleration;
            float deceleration = Grounded ? groundDeceleration : inAirDeceleration;

            switch (state) {
                case PlayerState.Idle:
                    targetMoveSpeed = 0.0f;
                    break;
                case PlayerState.Walk:
                    break;
                case PlayerState.Sprint:
                    targetMoveSpeed = SprintSpeed;
                    speedSetting = 2f;
                    // Stamina drains every frame the Sprint state builds a step; the amount per
                    // call is decided by gameData.
                    gameData.DrainStamina();
                    break;
            }

            // Scale speed based on input magnitude for gradual acceleration
            // Controller sticks produce 0-1 values, so threshold adapts to stick deflection
            if (_inputMagnitude > 0.01f) {
                // When walking/slow stick movement, cap max speed to input magnitude
                if (_inputMagnitude < 0.5f) {
                    targetMoveSpeed = Mathf.Min(targetMoveSpeed, _inputMagnitude * 2f * MoveSpeed);
                }
                // When sprinting, feel free to rest between MoveSpeed and SprintSpeed
                else if (state == PlayerState.Sprint) {
                    // Linear interpolation between MoveSpeed and SprintSpeed based on input
                    float sprintLerp = (_inputMagnitude - 0.5f) * 2f; // Remap 0.5-1.0 to 0-1
                    targetMoveSpeed = Mathf.Lerp(MoveSpeed, SprintSpeed, sprintLerp);
                }
            }

            Vector2 moveInput = GetMoveInput();
            bool shouldAccel = false;

            // Only allow acceleration based on input direction, allow backwards even with existing velocity
            if (moveInput.y > 0f || (hasBackwardMotion && moveInput.y < 0f))
            {
                if (lateralVelocity < targetMoveSpeed)
                {
                    shouldAccel = true;
                }
            }

            if (shouldAccel) {
                // The lerp starts from the measured speed: from 0 toward 2 with dt 0.02 and
                // acceleration 10 gives 0.4 m/s this frame.
                _speed = Mathf.Lerp(lateralVelocity, targetMoveSpeed, Time.deltaTime * acceleration);
                if (debuggingOn && _speed > 0) {
                    Debug.Log("Accelerating, speed: " + _speed);
                }
            }
            else {
                // Decelerating from 2 m/s with dt 0.02 and a rate of 10 gives 1.6 m/s.
                _speed = Mathf.Lerp(lateralVelocity, 0f, Time.deltaTime * deceleration);
                if (debuggingOn && _speed > 0) {
                    Debug.Log("Decelerating, speed: " + _speed);
                }
            }

            // Cap speed at sprint speed
            if (_speed > SprintSpeed) {
                _speed = SprintSpeed;
            }

            // Clamp to zero to avoid tiny drift
            if (_speed < 0.01f) {
                _speed = 0f;
            }

            // Calculate movement direction - send character forward in facing direction
            Vector3 movement = transform.forward;
            movement.y = 0; // Keep movement horizontal
            movement.Normalize();

            // Apply movement based on forward/backward input
            Vector3 moveDirection = movement * moveInput.y;

            // Scale by calculated speed
            Vector3 targetVector = moveDirection.normalized * _speed;

            if (_hasAnimator) {
                // Calculate normalized movement ratio for blend tree
                float movementRatio = 0f;

                // Handle transition from walk to sprint - prevent division by zero
                if (targetMoveSpeed == 0) {
                    targetMoveSpeed = MoveSpeed;
                }

                if (targetMoveSpeed > 0) {
                    // speedSetting doubles the ratio while sprinting, so a full walk reads 1 and a
                    // full sprint reads 2.
                    movementRatio = (_speed / targetMoveSpeed) * speedSetting;
                }

                // Ignore tiny ratios
                if (movementRatio < 0.05) {
                    movementRatio = 0f;
                }

                DoFootsteps(movementRatio);
                // The sign tells the blend tree forward from backward, and the next frame reads it
                // back as hasBackwardMotion.
                float forwardValue = moveInput.y < 0f ? -1f : 1f;

                animator.SetFloat(AnimIDMovement, movementRatio * forwardValue, 0f, Time.deltaTime);
            }

            return ApplyBounceAndVertical(targetVector);
        }

        /// <summary>
        /// Turns velocities in m/s into this frame's displacement and adds any bounce still left
        /// from a hit.
        /// </summary>
        private Vector3 ApplyBounceAndVertical(Vector3 targetVector) {
            // Apply bounce as a directional force, not velocity magnitude
            // Add it to the final targetVector after speed calculation
            if (_bounceForce.sqrMagnitude > 0.01f) {
                targetVector += _bounceForce;
                // Dampen bounce over time
                _bounceForce = Vector3.Lerp(_bounceForce, Vector3.zero, Time.deltaTime * 1f);
            }

            // Add vertical velocity (jumping/gravity)
            return targetVector * Time.deltaTime + new Vector3(0f, _verticalVelocity, 0f) * Time.deltaTime;
        }

        /// <summary>
        /// Calculate pitch and roll alignment to match ground slope.
        /// Uses the cached grounded detection and a downward raycast for the ground normal.
        /// Returns rotation for tilt alignment only, yaw rotation is handled separately.
        /// </summary>
        private Quaternion CalculatePitchAndRoll(Quaternion yaw) {
            if (!alignToSlope) {
                return Quaternion.identity;
            }

            // Choose ray origin near character center (prefer contact point if valid)
            Vector3 rayOrigin = transform.position;
            // The first ground contact is preferred because it sits at the feet rather than at the
            // transform's pivot.
            if (groundContacts != null && groundContacts.Length > 0) {
                rayOrigin = groundContacts[0].position;
            }
            // Push origin slightly upward to account for slope curvature
            Vector3 adjustedOrigin = rayOrigin + Vector3.up * 0.1f;

            // Determine a robust ray distance based on slope settings
            float baseRayDistance = Mathf.Max(0.25f, slopeRayDistance);

            // Cast a ray downward to detect ground normal, constrained to ground layers
            Vector3 targetUpNormal = Vector3.up; // Default to flat ground

            // Only a grounded character tilts; in the air the target is flat, so the body eases
            // back upright.
            if (Grounded && Physics.Raycast(adjustedOrigin, Vector3.down, out var hit, baseRayDistance, GroundLayers, QueryTriggerInteraction.Ignore)) {
                targetUpNormal = hit.normal;
            }

            // Restrict character tilt relative to world up by maxSlopeTilt (degrees)
            float slopeAngle = Vector3.Angle(Vector3.up, targetUpNormal);
            // Zero slope leaves the target at world up; otherwise the factor is capped at 1 so
            // gentle slopes are matched fully.
            float tiltFactor = slopeAngle < 0.001f ? 0f : Mathf.Clamp01(maxSlopeTilt / slopeAngle);
            Vector3 clampedTargetUp = Vector3.Slerp(Vector3.up, targetUpNormal, tiltFactor);

            // Smoothly interpolate to target orientation
            _smoothedGroundNormal = Vector3.Slerp(
                _smoothedGroundNormal,
                clampedTargetUp,
                slopeAlignSpeed * Time.deltaTime
            );

            // Normalize to prevent drift
            if (_smoothedGroundNormal.sqrMagnitude < 0.0001f) {
                _smoothedGroundNormal = Vector3.up;
            }

            // Project the yaw-only forward onto the slope plane
            Vector3 yawForward = yaw * Vector3.forward;
            Vector3 slopeForward = Vector3.ProjectOnPlane(yawForward, _smoothedGroundNormal).normalized;
            // Projection collapses only when the yaw forward is parallel to the smoothed normal,
            // and then the yaw right axis is projected instead.
            if (slopeForward.sqrMagnitude < 0.0001f) {
                Vector3 yawRight = yaw * Vector3.right;
                slopeForward = Vector3.ProjectOnPlane(yawRight, _smoothedGroundNormal).normalized;
            }

            Quaternion absoluteAlign = Quaternion.LookRotation(slopeForward, _smoothedGroundNormal);
            // Convert back to pitch/roll delta relative to the applied yaw
            return Quaternion.Inverse(yaw) * absoluteAlign;
        }

        /// <summary>
        /// Legacy method - kept for backwards compatibility.
        /// Use CalculatePitchAndRoll for new code.
        /// </summary>
        private void AlignToSlope() {
            if (!alignToSlope) {
                return;
            }

            // Choose ray origin near character center (prefer contact point if valid)
            Vector3 rayOrigin = transform.position;
            if (groundContacts != null && groundContacts.Length > 0) {
                rayOrigin = groundContacts[0].position;
            }
            // Push origin slightly upward to account for slope curvature
            Vector3 adjustedOrigin = rayOrigin + Vector3.up * 0.1f;

            // Determine a robust ray distance based on slope settings
            float baseRayDistance = Mathf.Max(0.25f, slopeRayDistance);

            // Cast a ray downward to detect ground normal, constrained to ground layers
            Vector3 targetUpNormal = Vector3.up; // Default to flat ground

            if (Grounded && Physics.Raycast(adjustedOrigin, Vector3.down, out var hit, baseRayDistance, GroundLayers, QueryTriggerInteraction.Ignore)) {
                targetUpNormal = hit.normal;
            }

            // Restrict character tilt relative to world up by maxSlopeTilt (degrees)
            float slopeAngle = Vector3.Angle(Vector3.up, targetUpNormal);
            float tiltFactor = slopeAngle < 0.001f ? 0f : Mathf.Clamp01(maxSlopeTilt / slopeAngle);
            Vector3 clampedTargetUp = Vector3.Slerp(Vector3.up, targetUpNormal, tiltFactor);

            // Smoothly interpolate to target orientation
            _smoothedGroundNormal = Vector3.Slerp(
                _smoothedGroundNormal,
                clampedTargetUp,
                slopeAlignSpeed * Time.deltaTime
            );

            // Normalize to prevent drift
            if (_smoothedGroundNormal.sqrMagnitude < 0.0001f) {
                _smoothedGroundNormal = Vector3.up;
            }

            // Project the character's forward direction onto the clamped ground plane
            Vector3 slopeForward = Vector3.ProjectOnPlane(transform.forward, _smoothedGroundNormal).normalized;

            // Fallback: if forward doesn't project well (nearly vertical slopes), use right direction
            if (slopeForward.sqrMagnitude < 0.0001f) {
                slopeForward = Vector3.ProjectOnPlane(transform.right, _smoothedGroundNormal).normalized;
            }

            // Create target rotation: face forward, with up normal from clamped slope
            Quaternion targetRotation = Quaternion.LookRotation(slopeForward, _smoothedGroundNormal);

            // Apply rotation smoothly
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                targetRotation,
                slopeAlignSpeed * Time.deltaTime
            );
        }

        /// <summary>
        /// Each particle system is started only if not already playing, so emission continues
        /// without restarting; every other state stops it on every frame.
        /// </summary>
        public void HandleVFX() {
            if (state == PlayerState.Walk || state == PlayerState.Sprint) {
                foreach (ParticleSystem dust in dustFx) {
                    if (!dust.isPlaying) {
                        dust.Play();
                    }
                }
            }
            else {
                foreach (ParticleSystem dust in dustFx) {
                    dust.Stop();
                }
            }

            if (state == PlayerState.Sprint && OnGrass()) {
                foreach (ParticleSystem leaves in leavesFx) {
                    if (!leaves.isPlaying) {
                        leaves.Play();
                    }
                }
            }
            else {
                foreach (ParticleSystem leaves in leavesFx) {
                    leaves.Stop();
                }
            }
        }

        private bool OnGrass() {
           // A one-unit-longer ray than the footstep check, 1.2 units, and the hit must be on the
           // layer named Ground; if that layer name is missing the lookup yields -1 and nothing
           // matches.
           if (Physics.Raycast(feetTransform.position, Vector3.down, out var hit, 1.2f, GroundLayers, QueryTriggerInteraction.Ignore) && hit.collider.gameObject.layer == LayerMask.NameToLayer("Ground")) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Regenerates at most once per interval, and only while grounded and not sprinting.
        /// </summary>
        private void RefreshStamina() {
            if (!isSprinting && Grounded) {
                if (Time.time - staminaRefreshLastTick > staminaRefreshInterval){
                    gameData.RefreshStamina();
                    staminaRefreshLastTick = Time.time;
                }
                else {
                    if(staminaDebuggingOn) { Debug.Log("trying to refresh, but not time yet! Time is: " + Time.time + ", the result is: " + (Time.time - staminaRefreshLastTick)); }
                }
            }
            else {
                if(staminaDebuggingOn) { Debug.Log("trying to refresh, but sprinting!"); }
            }
        }

        /// <summary>
        /// Jump lasts while the player is grounded with jump held; once airborne the state becomes
        /// InAir or FreeFall, and landing moves it to Idle, Walk or Sprint.
        /// </summary>
        private enum PlayerState
        {
            Idle,
            Walk,
            Sprint,
            Jump,
            InAir,
            FreeFall,
        }
    }
}
