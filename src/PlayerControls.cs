/*
 * Builds the player's input actions in code. Most actions are an InputAction with at most one
 * binding, and Move is a WASD composite. PlayerControls.Enable and Disable forward to
 * PlayerActions, which enables or disables each action in its All list, and an action reads no
 * input until it is enabled.
 */
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, as the engine generates them from the input-actions asset: one map,
/// Player, with keyboard and mouse bindings.
/// </summary>
public class PlayerControls
{
    public PlayerActions Player { get; } = new PlayerActions();

    public void Enable()
    {
        Player.Enable();
    }

    public void Disable()
    {
        Player.Disable();
    }

    public class PlayerActions
    {
        /// <summary>
        /// WASD is static because a property initializer cannot use instance members.
        /// </summary>
        public InputAction Move { get; } = WASD();
        public InputAction Look { get; } = new InputAction("Look", InputActionType.Value, "<Mouse>/delta");
        public InputAction Forward { get; } = new InputAction("Forward", InputActionType.Button, "<Keyboard>/upArrow");
        public InputAction Backward { get; } = new InputAction("Backward", InputActionType.Button, "<Keyboard>/downArrow");
        public InputAction Jump { get; } = new InputAction("Jump", InputActionType.Button, "<Keyboard>/space");
        public InputAction Sprint { get; } = new InputAction("Sprint", InputActionType.Button, "<Keyboard>/leftShift");
        public InputAction Primary { get; } = new InputAction("Primary", InputActionType.Button, "<Mouse>/leftButton");
        public InputAction Secondary { get; } = new InputAction("Secondary", InputActionType.Button, "<Mouse>/rightButton");
        public InputAction Third { get; } = new InputAction("Third", InputActionType.Button, "<Mouse>/middleButton");
        public InputAction Interact { get; } = new InputAction("Interact", InputActionType.Button, "<Keyboard>/e");
        /// <summary>
        /// Save, Load, Reload_Loot and Next get no binding here, so no device control triggers
        /// them.
        /// </summary>
        public InputAction Save { get; } = new InputAction("Save", InputActionType.Button);
        public InputAction Load { get; } = new InputAction("Load", InputActionType.Button);
        public InputAction Reload_Loot { get; } = new InputAction("Reload_Loot", InputActionType.Button);
        public InputAction Enter { get; } = new InputAction("Enter", InputActionType.Button, "<Keyboard>/enter");
        public InputAction Next { get; } = new InputAction("Next", InputActionType.Button);
        public InputAction Escape { get; } = new InputAction("Escape", InputActionType.Button, "<Keyboard>/escape");
        public InputAction Bark { get; } = new InputAction("Bark", InputActionType.Button, "<Keyboard>/b");

        /// <summary>
        /// A new array is built on every access, and an action left out of it is never enabled or
        /// disabled by Enable and Disable.
        /// </summary>
        private InputAction[] All => new[]
        {
            Move, Look, Forward, Backward, Jump, Sprint, Primary, Secondary, Third, Interact, Save, Load,
            Reload_Loot, Enter, Next, Escape, Bark
        };

        public void Enable()
        {
            foreach (var action in All)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (var action in All)
            {
                action.Disable();
            }
        }

        private static InputAction WASD()
        {
            var move = new InputAction("Move", InputActionType.Value);
            // The 2DVector composite turns the four keys into one Vector2: W alone gives (0, 1)
            // and D alone gives (1, 0). In its default mode, W with D gives about (0.71, 0.71), so
            // diagonals are no faster.
            move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w")
                .With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a")
                .With("Right", "<Keyboard>/d");
            return move;
        }
    }
}
