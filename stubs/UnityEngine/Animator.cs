// Stands in for UnityEngine.Animator, AnimatorStateInfo, AnimatorClipInfo, AnimationClip and AnimatorUpdateMode (parameters and the current state per layer; no controller asset).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, UnscaledTime = 2 }

    public class AnimationClip : Object
    {
        /// <summary>
        /// Every clip is 1 second long here; Unity gives the clip's real length.
        /// </summary>
        public float length => 1f;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        readonly string m_Name;

        internal AnimatorStateInfo(string name, float normalizedTime) { m_Name = name; this.normalizedTime = normalizedTime; }

        public float normalizedTime { get; }
        public float length => 1f;
        public int shortNameHash => m_Name == null ? 0 : Animator.StringToHash(m_Name);

        public bool IsName(string name) => name == m_Name;
        /// <summary>
        /// IsTag is always false here; Unity matches the state's tag.
        /// </summary>
        public bool IsTag(string tag) => false;
    }

    public class Animator : Behaviour
    {
        class State { public string name; public float start, startTime; public AnimationClip clip; }

        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        readonly Dictionary<int, State> m_States = new Dictionary<int, State>();

        public float speed { get; set; } = 1f;
        public bool logWarnings { get; set; } = true;
        public AnimatorUpdateMode updateMode { get; set; }
        public float playbackTime => Now - Layer(0).start;

        float Now => updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;

        // FNV-1a of the name; the name is remembered so Play(hash) finds the state again.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            lock (s_Names) s_Names[(int)h] = name;
            return (int)h;
        }

        State Layer(int layer)
        {
            if (layer < 0) layer = 0;
            if (!m_States.TryGetValue(layer, out var s)) m_States[layer] = s = new State { start = Now };
            return s;
        }

        public void SetBool(string name, bool value) { m_Params[name] = value; }
        public bool GetBool(string name) => m_Params.TryGetValue(name, out var v) && v is bool b && b;
        /// <summary>
        /// A trigger stays set until ResetTrigger, since no transition consumes it here as one does
        /// in Unity.
        /// </summary>
        public void SetTrigger(string name) { m_Params[name] = true; }
        public void ResetTrigger(string name) { m_Params[name] = false; }
        public void SetFloat(string name, float value) { m_Params[name] = value; }
        public void SetInteger(string name, int value) { m_Params[name] = value; }

        // The default normalized time keeps a state that is already playing; any other value restarts it there.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var s = Layer(layer);
            if (float.IsNegativeInfinity(normalizedTime) && s.name == stateName) return;
            s.name = stateName;
            s.clip = null;
            s.start = Now;
            s.startTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string name;
            lock (s_Names) s_Names.TryGetValue(stateNameHash, out name);
            Play(name, layer, normalizedTime);
        }

        /// <summary>
        /// These are empty here; Unity switches the animator into and out of recorder playback.
        /// </summary>
        public void StartPlayback() { }
        public void StopPlayback() { }
        /// <summary>
        /// Always false here, as no transitions exist.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var s = Layer(layerIndex);
            return new AnimatorStateInfo(s.name, (Now - s.start) * speed + s.startTime);
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var s = Layer(layerIndex);
            if (s.clip == null) s.clip = new AnimationClip { name = s.name ?? "" };
            return new[] { new AnimatorClipInfo { clip = s.clip } };
        }
    }
}
