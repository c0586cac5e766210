// Stand-in for UnityEngine.Input, Touch and TouchPhase: keys and touches as the Host last set them.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static Touch[] arrTouches = new Touch[0];
        static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }

        public static int touchCount { get { return arrTouches.Length; } }
        public static Touch GetTouch(int iIndex) { return arrTouches[iIndex]; }

        internal static void SetTouches(Touch[] touches) { arrTouches = touches == null ? new Touch[0] : (Touch[])touches.Clone(); }

        internal static void SetKey(KeyCode key, bool bDown)
        {
            if (bDown)
                keysHeld.Add(key);
            else
                keysHeld.Remove(key);
        }
    }

    /// <summary>
    /// Only position, deltaPosition, phase and fingerId exist, as plain fields; Unity's Touch also
    /// carries tapCount, deltaTime, pressure and more.
    /// </summary>
    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
        public int fingerId;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
}
