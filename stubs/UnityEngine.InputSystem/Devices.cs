// Stand-in for the Input System's devices (UnityEngine.InputSystem): Keyboard, Mouse and Touchscreen
// controls that read the keys the host holds this frame and held the frame before.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public string name { get; internal set; }
        public abstract object ReadValueAsObject();
        public virtual bool IsPressed() => false;
    }

    public sealed class ButtonControl : InputControl
    {
        bool m_Now => Devices.s_Now.Contains(name);
        public bool wasPressedThisFrame => m_Now && !Devices.s_Before.Contains(name);
        public float ReadValue() => m_Now ? 1f : 0f;
        public override object ReadValueAsObject() => ReadValue();
        public override bool IsPressed() => m_Now;
    }

    public sealed class Vector2Control : InputControl
    {
        internal Vector2 m_Value;
        public override object ReadValueAsObject() => m_Value;
        public override bool IsPressed() => m_Value.sqrMagnitude > 0f;
    }

    public abstract class InputDevice
    {
        internal ButtonControl Button(string name) => new ButtonControl { name = name };
    }

    public sealed class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; } = new Keyboard();
    }

    public sealed class Mouse : InputDevice
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public ButtonControl leftButton => Button("leftButton");
        public Vector2Control delta { get; } = new Vector2Control { name = "delta" };
    }

    public sealed class TouchControl
    {
        public ButtonControl press { get; } = new ButtonControl { name = "touch" };
    }

    /// Null unless the host adds one; its one touch is pressed while the host holds "touch".
    public sealed class Touchscreen : InputDevice
    {
        public static Touchscreen current { get; internal set; }
        public TouchControl[] touches { get; } = { new TouchControl() };
    }

    public static class InputSystem
    {
        /// A control by binding path: "<Keyboard>/w", "<Mouse>/leftButton", "<Mouse>/delta".
        public static InputControl FindControl(string path)
        {
            var parts = path.Split('/');
            string device = parts[0].Trim('<', '>'), control = parts[1];
            if (device == "Mouse") return control == "delta" ? Mouse.current.delta : (InputControl)Mouse.current.Button(control);
            // Any device other than Mouse resolves to a keyboard key with that control name, and a
            // path that names no real control still yields a control here, where the Input
            // System's FindControl gives null.
            return Keyboard.current.Button(control);
        }
    }

    internal static class Devices
    {
        internal static HashSet<string> s_Now = new HashSet<string>(), s_Before = new HashSet<string>();

        internal static void Update(ICollection<string> held, Vector2 mouseDelta)
        {
            s_Before = s_Now;
            s_Now = new HashSet<string>(held);
            Mouse.current.delta.m_Value = mouseDelta;
        }

        internal static void Reset()
        {
            s_Now = new HashSet<string>(); s_Before = new HashSet<string>();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Touchscreen.current = null;
        }
    }
}
