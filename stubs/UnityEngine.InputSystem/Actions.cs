// Stand-in for the Input System's actions (UnityEngine.InputSystem): an InputAction reads its bindings
// (control paths, or a 2D-vector composite of four buttons) from the devices each frame and raises
// started / performed / canceled as its value leaves, changes and returns to rest.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }

    public class InputAction
    {
        /// <summary>
        /// Carries nothing here, so a handler cannot read the value or the phase from it as it can
        /// in the Input System.
        /// </summary>
        public struct CallbackContext { }

        /// <summary>Adds the parts of a composite binding.</summary>
        public struct CompositeSyntax
        {
            internal Dictionary<string, string> m_Parts;
            public CompositeSyntax With(string name, string binding)
            {
                m_Parts[name] = binding;
                return this;
            }
        }

        static readonly List<InputAction> s_Enabled = new List<InputAction>();
        readonly List<string> m_Bindings = new List<string>();
        readonly List<Dictionary<string, string>> m_Composites = new List<Dictionary<string, string>>();
        object m_Value;

        public InputActionType type { get; }
        public bool enabled { get; private set; }

        public event Action<CallbackContext> started, performed, canceled;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            Host.InputPhase += () => { foreach (var a in s_Enabled.ToList()) a.Update(); };
            Host.ResetPhase += s_Enabled.Clear;
        }

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.type = type;
            if (binding != null) AddBinding(binding);
        }

        public void AddBinding(string path) => m_Bindings.Add(path);

        /// <summary>"2DVector" with parts Up, Down, Left and Right: a normalized direction.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            // The composite name is ignored, so every composite is read as an Up/Down/Left/Right
            // 2D vector.
            var parts = new Dictionary<string, string>();
            m_Composites.Add(parts);
            return new CompositeSyntax { m_Parts = parts };
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            s_Enabled.Add(this);
        }

        public void Disable()
        {
            // Unlike the Input System, disabling an action that is in progress raises no canceled
            // here; the value is just dropped.
            enabled = false;
            m_Value = null;
            s_Enabled.Remove(this);
        }

        public T ReadValue<T>() where T : struct => m_Value is T v ? v : default;

        /// <summary>Actuated to the press point (0.5).</summary>
        public bool IsPressed() => Magnitude(m_Value) >= 0.5f;

        static float Magnitude(object value) => value is Vector2 v ? v.magnitude : value is float f ? Mathf.Abs(f) : 0f;

        static float Button(string path) => InputSystem.FindControl(path).IsPressed() ? 1f : 0f;

        /// <summary>The most actuated binding's value this frame, then the phase changes it makes.</summary>
        void Update()
        {
            object value = null;
            foreach (var path in m_Bindings)
            {
                var v = InputSystem.FindControl(path).ReadValueAsObject();
                if (Magnitude(v) > Magnitude(value)) value = v;
            }
            foreach (var parts in m_Composites)
            {
                float Part(string part) => parts.TryGetValue(part, out var path) ? Button(path) : 0f;
                var v = new Vector2(Part("Right") - Part("Left"), Part("Up") - Part("Down"));
                if (v.sqrMagnitude > 0f) v = v * (1f / v.magnitude);
                if (Magnitude(v) > Magnitude(value)) value = v;
            }
            bool was = Magnitude(m_Value) > 0f, now = Magnitude(value) > 0f;
            bool changed = !Equals(value, m_Value);
            m_Value = now ? value : null;
            if (!was && now)
            {
                Raise(started);
                Raise(performed);
            }
            else if (was && !now) Raise(canceled);
            else if (now && changed && type != InputActionType.Button) Raise(performed);
        }

        void Raise(Action<CallbackContext> handlers)
        {
            if (handlers == null) return;
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
            {
                try { h(new CallbackContext()); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
