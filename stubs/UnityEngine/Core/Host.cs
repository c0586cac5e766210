// Stand-in for the Unity player loop: the host steps frames, sends focus changes and clears the scene.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>Engine work done each frame for a component (agents, rigidbodies), after Update and coroutines.</summary>
    internal interface IHostStepped
    {
        void HostStep(float fDeltaTime);
    }

    public static partial class Host
    {
        /// <summary>Unscaled seconds per frame.</summary>
        public static float FrameTime = 1f / 30f;

        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        // The scene: root objects in order (prefabs are never here).
        static readonly List<GameObject> s_roots = new List<GameObject>();

        public static void Step()
        {
            Time.Advance(FrameTime);
            RunStarts();
            // FixedUpdate is never sent here, unlike Unity, which calls it on a fixed timestep
            // before Update. Each frame here sends only Update, LateUpdate and OnGUI.
            SendToLive("Update");
            RunInvokes();
            RunCoroutines();
            foreach (GameObject go in SceneObjects(true))
                foreach (Component component in go.m_components.ToArray())
                    if (component is IHostStepped stepped && !component.m_bDestroyed && !(component is Behaviour behaviour && !behaviour.enabled))
                        stepped.HostStep(Time.deltaTime);
            SendToLive("LateUpdate");
            GUI.BeginFrame();
            // OnGUI runs once per frame here, while Unity calls it at least twice per frame (for a
            // layout event and a repaint event) and again for each input event.
            SendToLive("OnGUI");
            ProcessDestroys();
        }

        public static void Run(float fSeconds)
        {
            int iFrames = (int)Math.Ceiling(fSeconds / (double)FrameTime - 1e-6);
            for (int i = 0; i < iFrames; i++)
                Step();
        }

        public static void SetFocus(bool bFocus)
        {
            Application.SetFocused(bFocus);
            foreach (MonoBehaviour behaviour in LiveBehaviours(false))
                SendIfLive(behaviour, "OnApplicationFocus", bFocus);
            foreach (MonoBehaviour behaviour in LiveBehaviours(false))
                SendIfLive(behaviour, "OnApplicationPause", !bFocus);
        }

        public static void Clear()
        {
            foreach (GameObject root in s_roots.ToArray())
                DestroyNow(root);
            s_roots.Clear();
            s_pendingStarts.Clear();
            s_pendingDestroys.Clear();
            s_invokes.Clear();
            foreach (Coroutine coroutine in s_coroutines)
                coroutine.m_bDone = true;
            s_coroutines.Clear();
            Resources.ClearCache();
            Time.Reset();
            GUI.BeginFrame();
        }

        /// <summary>Runs the destroys queued by Object.Destroy now instead of at the end of the frame.</summary>
        public static void ProcessDestroys()
        {
            while (s_pendingDestroys.Count > 0)
            {
                Object obj = s_pendingDestroys[0];
                s_pendingDestroys.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        // ---- The scene's roots ----

        internal static void AddRoot(GameObject go)
        {
            if (!go.m_bPrefab && !go.m_bDestroyed && !s_roots.Contains(go))
                s_roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) { s_roots.Remove(go); }

        internal static int RootIndex(GameObject go) { return s_roots.IndexOf(go); }

        internal static void SetRootIndex(GameObject go, int iIndex)
        {
            if (!s_roots.Remove(go))
                return;
            s_roots.Insert(Math.Clamp(iIndex, 0, s_roots.Count), go);
        }

        /// <summary>The scene's objects in hierarchy order (parent before children), optionally active ones only.</summary>
        internal static List<GameObject> SceneObjects(bool bActiveOnly = false)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject root in s_roots)
                Collect(root.m_transform, list, bActiveOnly);
            return list;
        }

        static void Collect(Transform transform, List<GameObject> list, bool bActiveOnly)
        {
            if (bActiveOnly && !transform.m_gameObject.m_bActiveSelf)
                return;
            list.Add(transform.m_gameObject);
            foreach (Transform child in transform.m_children)
                Collect(child, list, bActiveOnly);
        }

        static List<GameObject> Subtree(GameObject go)
        {
            List<GameObject> list = new List<GameObject>();
            Collect(go.m_transform, list, false);
            return list;
        }

        static List<MonoBehaviour> LiveBehaviours(bool bStartedOnly)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in SceneObjects(true))
                foreach (Component component in go.m_components)
                    if (component is MonoBehaviour behaviour && behaviour.m_bEnableSent && (behaviour.m_bStarted || !bStartedOnly))
                        list.Add(behaviour);
            return list;
        }

        static void SendToLive(string strMessage)
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours(true))
                SendIfLive(behaviour, strMessage);
        }

        // Checked again just before the call: an earlier script this frame may have switched it off.
        static void SendIfLive(MonoBehaviour behaviour, string strMessage, params object[] args)
        {
            if (behaviour.m_bEnableSent && !behaviour.m_bDestroyed)
                Send(behaviour, strMessage, args);
        }
    }
}
