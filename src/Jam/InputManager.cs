using System;
using UnityEngine;

namespace Jam
{
    public enum InputDeviceType
    {
        KeyboardMouse,
        Gamepad
    }

    /// <summary>
    /// Holds the look sensitivity per device type and tells listeners when a setting changes it.
    /// A sensitivity of 5 is the full look speed.
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        public static InputManager Instance { get; private set; }

        public event Action<Vector2> onInputSensitivityChanged;

        public InputDeviceType currentInputType = InputDeviceType.KeyboardMouse;
        public float MouseXAxisSensitivity = 5f;
        public float GamepadXAxisSensitivity = 5f;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Sets the X sensitivity of the current device type (for a settings slider) and raises
        /// onInputSensitivityChanged with it as x.
        /// </summary>
        public void SetXAxisSensitivity(float value)
        {
            if (currentInputType == InputDeviceType.KeyboardMouse)
            {
                MouseXAxisSensitivity = value;
            }
            else
            {
                GamepadXAxisSensitivity = value;
            }
            onInputSensitivityChanged?.Invoke(new Vector2(value, 0f));
        }
    }
}
