// Stand-in for Unity's Animator: keeps its parameters and the state asked for; nothing animates here.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int hash;
        internal float start;
        internal float duration;
        public int fullPathHash => hash;
        /// <summary>
        /// Play never sets duration, so normalizedTime is always 1 and length is always 0 here,
        /// whereas in Unity they follow the clip that is playing.
        /// </summary>
        public float normalizedTime => duration > 0 ? (Time.time - start) / duration : 1f;
        public float length => duration;
        public bool loop => false;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        private AnimatorStateInfo state;

        public float speed { get; set; } = 1f;
        public AnimatorControllerParameter[] parameters { get; set; } = System.Array.Empty<AnimatorControllerParameter>();

        /// <summary>
        /// string.GetHashCode can differ from one process to the next on some .NET runtimes, while
        /// Unity's hash of a name is fixed; compare only hashes made in the same run.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => values[id] = true;
        public void SetBool(string name, bool value) => values[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => values[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => values.TryGetValue(id, out var v) && (bool)v;
        public void SetFloat(string name, float value) => values[StringToHash(name)] = value;
        public float GetFloat(string name) => values.TryGetValue(StringToHash(name), out var v) ? (float)v : 0f;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => values[id] = value;
        public int GetInteger(string name) => values.TryGetValue(StringToHash(name), out var v) ? (int)v : 0;
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => state = new AnimatorStateInfo { hash = StringToHash(stateName), start = Time.time };
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) => state = new AnimatorStateInfo { hash = stateNameHash, start = Time.time };
        public void Rebind() { values.Clear(); state = default; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => state;
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;
    }
}
