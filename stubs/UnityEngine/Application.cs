// Stand-in for UnityEngine.Application: data folder, network, focus and platform, all set by the Host.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string strDataPath;

        public static string persistentDataPath
        {
            get
            {
                if (strDataPath == null)
                    SetDataPath(Path.Combine(Directory.GetCurrentDirectory(), "data"));
                return strDataPath;
            }
        }

        public static NetworkReachability internetReachability { get; internal set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static bool isFocused { get; internal set; } = true;

        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.Android;

        // No browser here: the address is logged as what the player would be sent to.
        public static void OpenURL(string strUrl) { Host.Log("OPEN URL " + strUrl); }

        internal static void SetFocused(bool bFocused) { isFocused = bFocused; }

        internal static void SetDataPath(string strPath)
        {
            strDataPath = Path.GetFullPath(strPath);
            Directory.CreateDirectory(strDataPath);
        }
    }
}
