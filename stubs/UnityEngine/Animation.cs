// Stand-in for the engine's Animator and ParticleSystem (UnityEngine): parameters and triggers, one state
// at a time whose normalizedTime grows by 1 a second of game time, the controller's trigger transitions as
// a table (trigger name to state name), and a pose: each frame it writes back the bones under it as they were
// first seen (no clips). Particle systems that only play and stop.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public float normalizedTime;
        public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        /// <summary>Host side: the controller asset's transitions; a trigger that is set plays its state.</summary>
        [System.NonSerialized] public Dictionary<string, string> transitions = new Dictionary<string, string>();
        readonly Dictionary<Transform, (Vector3, Quaternion)> m_Pose = new Dictionary<Transform, (Vector3, Quaternion)>();
        string m_State = "";
        float m_Time;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook() => Host.AfterUpdatePhase += () =>
        {
            foreach (var a in FindObjectsOfType<Animator>()) a.Advance();
        };

        /// <summary>A stable hash of the name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }

        public string stateName => m_State;

        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var v) ? v : 0f;

        /// <summary>Moves toward the value, reaching it after dampTime.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime) =>
            m_Floats[id] = dampTime <= 0f ? value : Mathf.Lerp(GetFloat(id), value, deltaTime / dampTime);

        public void SetBool(int id, bool value) => m_Bools[id] = value;

        public void SetTrigger(int id) => m_Triggers.Add(id);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => m_Triggers.Remove(id);

        public void Play(string stateName, int layer = -1)
        {
            m_State = stateName;
            m_Time = 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { shortNameHash = StringToHash(m_State), normalizedTime = m_Time };

        /// <summary>After Update: the pose is written, a set trigger with a transition is used up and
        /// plays its state.</summary>
        void Advance()
        {
            foreach (var bone in GetComponentsInChildren<Transform>())
            {
                if (bone == transform) continue;
                if (!m_Pose.TryGetValue(bone, out var pose)) m_Pose[bone] = (bone.localPosition, bone.localRotation);
                else (bone.localPosition, bone.localRotation) = pose;
            }
            m_Time += Time.deltaTime;
            foreach (var t in transitions.Where(t => m_Triggers.Remove(StringToHash(t.Key))).ToList()) Play(t.Value);
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
