// Stand-in for the engine's events (UnityEngine.Events): UnityEvent and UnityAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> m_Listeners = new List<UnityAction>();
        /// <summary>
        /// Only listeners added at run time exist here; UnityEvent's persistent calls, set in the
        /// Inspector, have no counterpart.
        /// </summary>
        public void AddListener(UnityAction call) => m_Listeners.Add(call);
        public void Invoke() { foreach (var l in m_Listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => m_Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_Listeners.Remove(call);
        public void Invoke(T0 arg) { foreach (var l in m_Listeners.ToArray()) l(arg); }
    }
}
