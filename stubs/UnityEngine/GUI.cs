// Stand-in for UnityEngine.GUI, GUIStyle and TextAnchor: immediate-mode labels recorded per frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public static readonly List<string> Labels = new List<string>();

        public static void Label(Rect position, string strText, GUIStyle style) { Labels.Add(strText); }

        // Called by the frame step right before OnGUI, so Labels holds only this frame's labels.
        internal static void BeginFrame() { Labels.Clear(); }
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public enum TextAnchor { UpperLeft }
}
