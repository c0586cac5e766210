// Stand-in for UnityEngine.MonoBehaviour and its coroutine types: scripts whose messages, invokes and coroutines Host runs.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_bAwoken;
        // OnEnable was sent and OnDisable not yet: the script is live (active in hierarchy and enabled).
        internal bool m_bEnableSent;
        internal bool m_bStarted;

        /// <summary>Calls the method by name (private too) after the delay in scaled seconds.</summary>
        public void Invoke(string methodName, float time) { Host.AddInvoke(this, methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // Unity refuses these too; a zero rate would fire forever within one frame.
            if (repeatRate <= 0.00001f)
                throw new System.ArgumentException("Invoke repeat rate has to be larger than 0.00001F");
            Host.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke() { Host.CancelInvokes(this, null); }

        public void CancelInvoke(string methodName) { Host.CancelInvokes(this, methodName); }

        /// <summary>Runs the routine at once up to its first yield; Host resumes it each frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }

        // Matches by instance: passing a freshly made enumerator stops nothing, as in Unity.
        public void StopCoroutine(IEnumerator routine) { Host.StopCoroutines(this, routine); }

        public void StopAllCoroutines() { Host.StopCoroutines(this, null); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_fSeconds;

        public WaitForSeconds(float seconds) { m_fSeconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        // Nested enumerators yielded by the routine run on top of it.
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_bDone;
        internal int m_iResumeFrame;
        internal double m_dResumeTime;
        internal Coroutine m_waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
            m_stack.Push(routine);
        }
    }
}
