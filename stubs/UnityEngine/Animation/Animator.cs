// Stand-in for Unity's UnityEngine.Animator and its info structs/enums: parameters, layer weights, speed and the state asked
// for by Play are kept; nothing animates. Triggers stay set until ResetTrigger (no state machine consumes them).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public struct AnimatorStateInfo
    {
        internal int m_Name;
        internal float m_NormalizedTime, m_Length, m_Speed;
        internal bool m_Loop;
        public int fullPathHash => m_Name;
        public int shortNameHash => m_Name;
        [System.Obsolete] public int nameHash => m_Name;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public float speedMultiplier => 1f;
        public bool loop => m_Loop;
        public bool IsName(string name) => Animator.StringToHash(name) == m_Name || Animator.StringToHash(Last(name)) == m_Name;
        static string Last(string n) { int i = n.LastIndexOf('.'); return i >= 0 ? n.Substring(i + 1) : n; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public struct AnimatorTransitionInfo
    {
        public int fullPathHash => 0;
        public int nameHash => 0;
        public float normalizedTime => 0f;
        public bool IsName(string name) => false;
    }

    public sealed class AnimatorControllerParameter
    {
        public string name { get; set; }
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public sealed class Avatar : Object
    {
        public bool isValid => true;
        public bool isHuman => false;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_LayerStates = new Dictionary<int, int>();
        readonly Dictionary<int, float> m_LayerStateStart = new Dictionary<int, float>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                // a stable 32-bit hash (FNV-1a) standing in for Unity's CRC of the name
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool logWarnings { get; set; } = true;
        public bool fireEvents { get; set; } = true;
        public bool isInitialized => gameObject != null && gameObject.activeInHierarchy;
        public bool isHuman => avatar != null && avatar.isHuman;

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var l = new List<AnimatorControllerParameter>();
                // Lists only parameters set so far, named by hash rather than by the controller's
                // names; Unity lists the controller's own parameters.
                foreach (var kv in m_Floats) l.Add(new AnimatorControllerParameter { name = "#" + kv.Key, type = AnimatorControllerParameterType.Float, defaultFloat = kv.Value });
                foreach (var kv in m_Bools) l.Add(new AnimatorControllerParameter { name = "#" + kv.Key, type = AnimatorControllerParameterType.Bool, defaultBool = kv.Value });
                foreach (var kv in m_Ints) l.Add(new AnimatorControllerParameter { name = "#" + kv.Key, type = AnimatorControllerParameterType.Int, defaultInt = kv.Value });
                return l.ToArray();
            }
        }

        public void SetFloat(string name, float value) => m_Floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        /// <summary>
        /// Damping is ignored and the value is set at once; Unity eases toward it over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetInteger(string name, int value) => m_Ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => m_Ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_Ints.TryGetValue(id, out int v) ? v : 0;
        public void SetBool(string name, bool value) => m_Bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_Bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out bool v) && v;
        // triggers are bool parameters that stay set until reset (GetBool reads them, as in Unity)
        public void SetTrigger(string name) => m_Bools[StringToHash(name)] = true;
        public void SetTrigger(int id) => m_Bools[id] = true;
        public void ResetTrigger(string name) => m_Bools[StringToHash(name)] = false;
        public void ResetTrigger(int id) => m_Bools[id] = false;

        public void SetLayerWeight(int layerIndex, float weight) => m_LayerWeights[layerIndex] = weight;

        public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, 0f);
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            // A layer of -1 becomes layer 0 and normalizedTime is subtracted from Time.time as
            // seconds; Unity searches the layers for the state and scales normalized time by the
            // clip length.
            int l = layer < 0 ? 0 : layer;
            m_LayerStates[l] = stateNameHash;
            m_LayerStateStart[l] = Time.time - (float.IsInfinity(normalizedTime) ? 0f : normalizedTime);
        }
        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => Play(stateName, layer);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => Play(stateName, layer, normalizedTimeOffset);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) => Play(stateHashName, layer, normalizedTimeOffset);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            m_LayerStates.TryGetValue(layerIndex, out int state);
            float start = m_LayerStateStart.TryGetValue(layerIndex, out float s) ? s : 0f;
            // Length is always 1 and normalizedTime is elapsed seconds times speed, whatever the
            // clip: after Play(h, 0, 0.5f) at Time.time 5, reading at 6 with speed 2 gives (6 -
            // 4.5) * 2 = 3.
            return new AnimatorStateInfo { m_Name = state, m_Length = 1f, m_Speed = speed, m_NormalizedTime = (Time.time - start) * speed };
        }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
        public bool IsInTransition(int layerIndex) => false;
        /// <summary>
        /// Always true; Unity answers from the controller's states.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) => true;

        /// <summary>
        /// These IK and look-at setters, like Update below, do nothing here; Unity applies them
        /// during the IK pass, and Update advances the animator by deltaTime.
        /// </summary>
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetLookAtWeight(float weight) { }
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) { }
        public void Update(float deltaTime) { }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
