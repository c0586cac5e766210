// Stand-in for Unity's script lifecycle: messages by name, activation, deferred destroys, invokes and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Host
    {
        static readonly List<MonoBehaviour> s_pendingStarts = new List<MonoBehaviour>();
        static readonly List<Object> s_pendingDestroys = new List<Object>();
        static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        static long s_iInvokeSeq;

        sealed class PendingInvoke
        {
            public MonoBehaviour target;
            public string strName;
            public MethodInfo method;
            public double dDue;
            public float fRate;
            public long iSeq;
        }

        // ---- Messages ----

        /// <summary>A method by name on the type or its bases, private included; iArgs 1 also accepts a method without parameters.</summary>
        internal static MethodInfo FindMethod(Type type, string strName, int iArgs)
        {
            if (s_methods.TryGetValue((type, strName, iArgs), out MethodInfo cached))
                return cached;
            MethodInfo found = null, fallback = null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type level = type; level != null && found == null; level = level.BaseType)
            {
                foreach (MethodInfo method in level.GetMethods(flags))
                {
                    if (method.Name != strName || method.IsGenericMethodDefinition)
                        continue;
                    int iParams = method.GetParameters().Length;
                    if (iParams == iArgs)
                    {
                        found = method;
                        break;
                    }
                    if (iParams == 0 && fallback == null)
                        fallback = method;
                }
            }
            found = found ?? fallback;
            s_methods[(type, strName, iArgs)] = found;
            return found;
        }

        /// <summary>Sends a message if the target has it. Like Unity, an exception in a script is logged and the frame goes on.</summary>
        internal static bool Send(object target, string strName, params object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), strName, args.Length);
            if (method == null)
                return false;
            Call(target, method, args);
            return true;
        }

        static void Call(object target, MethodInfo method, object[] args)
        {
            object result;
            try
            {
                result = method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                LogException(target, method.Name, e.InnerException);
                return;
            }
            catch (ArgumentException e)
            {
                LogException(target, method.Name, e);
                return;
            }
            // A message written as a coroutine (IEnumerator Start) runs as one.
            if (result is IEnumerator routine && target is MonoBehaviour behaviour)
                StartCoroutine(behaviour, routine);
        }

        static void LogException(object target, string strMethod, Exception e)
        {
            // Exceptions are reported here through Debug.LogError as one line with only the first
            // stack frame, whereas Unity logs the exception itself through Debug.LogException with
            // its full trace.
            string strWhere = (e.StackTrace ?? "").Split('\n')[0].Trim();
            Debug.LogError(e.GetType().Name + " in " + target.GetType().Name + "." + strMethod + ": " + e.Message + " (" + strWhere + ")");
        }

        internal static void SendMessage(GameObject go, string strName)
        {
            // Unity sends nothing to inactive objects.
            if (!go.activeInHierarchy)
                return;
            bool bReceived = false;
            foreach (Component component in go.m_components.ToArray())
                if (component is MonoBehaviour behaviour && !behaviour.m_bDestroyed)
                    bReceived |= Send(behaviour, strName);
            if (!bReceived)
                Debug.LogError("SendMessage " + strName + " has no receiver on " + go.name + "!");
        }

        // ---- Activation ----

        internal static void Wake(MonoBehaviour behaviour)
        {
            GameObject go = behaviour.m_gameObject;
            if (behaviour.m_bDestroyed || go is null || !go.activeInHierarchy)
                return;
            if (!behaviour.m_bAwoken)
            {
                behaviour.m_bAwoken = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.m_bEnabled && !behaviour.m_bEnableSent && !behaviour.m_bDestroyed && go.activeInHierarchy)
            {
                behaviour.m_bEnableSent = true;
                if (!behaviour.m_bStarted)
                    s_pendingStarts.Add(behaviour);
                Send(behaviour, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour behaviour)
        {
            if (!behaviour.m_bEnableSent)
                return;
            behaviour.m_bEnableSent = false;
            Send(behaviour, "OnDisable");
        }

        /// <summary>After go's activeSelf or parent changed: wakes or disables every script below it to match.</summary>
        internal static void RefreshActive(GameObject go)
        {
            foreach (GameObject obj in Subtree(go))
            {
                foreach (Component component in obj.m_components.ToArray())
                {
                    if (!(component is MonoBehaviour behaviour))
                        continue;
                    if (obj.activeInHierarchy)
                        Wake(behaviour);
                    else
                    {
                        // Deactivating the object (not just disabling the script) ends its coroutines.
                        StopCoroutines(behaviour, null);
                        Disable(behaviour);
                    }
                }
            }
        }

        internal static void WakeAsset(ScriptableObject asset)
        {
            Send(asset, "Awake");
            Send(asset, "OnEnable");
        }

        static void RunStarts()
        {
            // Starts may create objects whose own Start is due this frame too.
            while (s_pendingStarts.Count > 0)
            {
                MonoBehaviour[] pending = s_pendingStarts.ToArray();
                s_pendingStarts.Clear();
                foreach (MonoBehaviour behaviour in pending)
                {
                    if (behaviour.m_bStarted || !behaviour.m_bEnableSent || behaviour.m_bDestroyed)
                        continue;
                    behaviour.m_bStarted = true;
                    Send(behaviour, "Start");
                }
            }
        }

        // ---- Destroy ----

        internal static void QueueDestroy(Object obj)
        {
            if (obj == null)
                return;
            if (obj is Transform)
                Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
            else if (!s_pendingDestroys.Contains(obj))
                s_pendingDestroys.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null || obj.m_bDestroying)
                return;
            if (obj is Transform)
            {
                QueueDestroy(obj);
                return;
            }
            obj.m_bDestroying = true;
            List<GameObject> objects = obj is GameObject go ? Subtree(go) : new List<GameObject>();
            List<Component> components = new List<Component>();
            if (obj is Component single)
                components.Add(single);
            foreach (GameObject member in objects)
                components.AddRange(member.m_components);
            foreach (Component component in components)
            {
                if (component is MonoBehaviour behaviour)
                {
                    StopCoroutines(behaviour, null);
                    Disable(behaviour);
                }
            }
            foreach (Component component in components)
                if (component is MonoBehaviour behaviour && behaviour.m_bAwoken)
                    Send(behaviour, "OnDestroy");
            foreach (Component component in components)
            {
                component.m_bDestroyed = true;
                if (component is MonoBehaviour behaviour)
                    CancelInvokes(behaviour, null);
            }
            foreach (GameObject member in objects)
                member.m_bDestroyed = true;
            obj.m_bDestroyed = true;
            if (obj is GameObject root)
            {
                Transform transform = root.m_transform;
                if (transform.m_parent is null)
                    RemoveRoot(root);
                else
                    transform.m_parent.m_children.Remove(transform);
                transform.m_parent = null;
            }
            else if (obj is Component component && component.m_gameObject is not null)
                component.m_gameObject.m_components.Remove(component);
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour target, string strName, float fDelay, float fRate)
        {
            MethodInfo method = FindMethod(target.GetType(), strName, 0);
            if (method == null || method.GetParameters().Length != 0)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + strName + " couldn't be called.");
                return;
            }
            s_invokes.Add(new PendingInvoke
            {
                target = target, strName = strName, method = method, fRate = fRate,
                dDue = Time.s_dTime + Math.Max(0f, fDelay), iSeq = ++s_iInvokeSeq
            });
        }

        internal static void CancelInvokes(MonoBehaviour target, string strName)
        {
            s_invokes.RemoveAll(pending => ReferenceEquals(pending.target, target) && (strName == null || pending.strName == strName));
        }

        // Due invokes in time order; they fire on inactive or disabled scripts, never on destroyed ones.
        static void RunInvokes()
        {
            while (true)
            {
                PendingInvoke next = null;
                foreach (PendingInvoke pending in s_invokes)
                    if (pending.dDue <= Time.s_dTime && (next == null || pending.dDue < next.dDue || (pending.dDue == next.dDue && pending.iSeq < next.iSeq)))
                        next = pending;
                if (next == null)
                    return;
                if (next.fRate < 0f || next.target.m_bDestroyed)
                    s_invokes.Remove(next);
                else
                    next.dDue += next.fRate;
                if (!next.target.m_bDestroyed)
                    Call(next.target, next.method, null);
            }
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                throw new ArgumentNullException(nameof(routine));
            if (owner.m_gameObject is null || !owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine);
            s_coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator onlyRoutine)
        {
            foreach (Coroutine coroutine in s_coroutines.ToArray())
                if (ReferenceEquals(coroutine.m_owner, owner) && (onlyRoutine == null || ReferenceEquals(coroutine.m_routine, onlyRoutine)))
                    Finish(coroutine);
        }

        static void Finish(Coroutine coroutine)
        {
            coroutine.m_bDone = true;
            s_coroutines.Remove(coroutine);
        }

        static void Advance(Coroutine coroutine)
        {
            while (!coroutine.m_bDone)
            {
                IEnumerator top = coroutine.m_stack.Peek();
                bool bMoved;
                try
                {
                    bMoved = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(coroutine.m_owner, "coroutine", e);
                    Finish(coroutine);
                    return;
                }
                if (coroutine.m_bDone)
                    return;
                if (!bMoved)
                {
                    coroutine.m_stack.Pop();
                    if (coroutine.m_stack.Count == 0)
                        Finish(coroutine);
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    coroutine.m_stack.Push(nested);
                    continue;
                }
                // WaitForEndOfFrame and WaitForFixedUpdate get no special case here and resume on
                // the next frame's coroutine pass, like yield null, whereas Unity resumes them at
                // the end of the current frame or after the next physics step.
                coroutine.m_iResumeFrame = Time.frameCount + 1;
                coroutine.m_dResumeTime = yielded is WaitForSeconds wait ? Time.s_dTime + wait.m_fSeconds : 0;
                coroutine.m_waitFor = yielded as Coroutine;
                return;
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                if (coroutine.m_bDone)
                    continue;
                if (coroutine.m_owner.m_bDestroyed || !coroutine.m_owner.m_gameObject.activeInHierarchy)
                {
                    Finish(coroutine);
                    continue;
                }
                if (Time.frameCount < coroutine.m_iResumeFrame || Time.s_dTime < coroutine.m_dResumeTime
                    || (coroutine.m_waitFor != null && !coroutine.m_waitFor.m_bDone))
                    continue;
                Advance(coroutine);
            }
        }
    }
}
