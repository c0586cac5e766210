// Stand-in for UnityEngine.Debug: console logging through Host.Log; always a debug build.
namespace UnityEngine
{
    public static class Debug
    {
        // The scripts guard their diagnostics with this; a development build prints them.
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Host.Log(Text(message)); }
        public static void LogWarning(object message) { Host.Log("WARNING: " + Text(message)); }
        public static void LogError(object message) { Host.Log("ERROR: " + Text(message)); }

        // Unity prints "Null" for a null message.
        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
    }
}
