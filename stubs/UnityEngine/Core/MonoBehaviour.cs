// Stand-in for Unity's UnityEngine.MonoBehaviour: script components run by EngineLoop (messages, coroutines, Invoke).
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // lifecycle state kept by EngineLoop
        internal bool m_Awoken, m_Started, m_OnEnableCalled;


        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!isActiveAndEnabledForCoroutines())
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine, null);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            // A null or empty methodName is not rejected here and goes straight to the method
            // lookup, unlike Unity, which throws NullReferenceException for it before any lookup.
            var m = EngineLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = m.Invoke(this, value == null && m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
            if (routine == null) return null;
            if (!isActiveAndEnabledForCoroutines()) return null;
            return EngineLoop.StartCoroutine(this, routine, methodName);
        }
        bool isActiveAndEnabledForCoroutines() => m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed;

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(this, c => c.m_Routine == routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineLoop.StopCoroutines(this, c => c == routine); }
        public void StopCoroutine(string methodName) => EngineLoop.StopCoroutines(this, c => c.m_MethodName == methodName);
        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 1E-05f && repeatRate != 0f) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
            EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        }
        public void CancelInvoke() => EngineLoop.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);
        public bool IsInvoking() => EngineLoop.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }
}
