// Stand-in for what the device gives a Unity game (log console, touches, keys, network, screen, storage, platform): the Host sets them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Host
    {
        public static readonly List<string> LogLines = new List<string>();
        public static event Action<string> Logged;

        public static void Log(string strLine)
        {
            LogLines.Add(strLine);
            Console.Out.WriteLine(strLine);
            Logged?.Invoke(strLine);
        }

        // The fingers on the screen from now on; no arguments lifts them all.
        public static void SetTouches(params Touch[] touches) { Input.SetTouches(touches); }

        public static void SetKey(KeyCode key, bool bDown) { Input.SetKey(key, bDown); }

        public static void SetReachability(bool bOnline)
        {
            Application.internetReachability = bOnline ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        }

        public static void SetScreen(int iWidth, int iHeight)
        {
            Screen.width = iWidth;
            Screen.height = iHeight;
        }

        public static void SetDataPath(string strPath)
        {
            Application.SetDataPath(strPath);
            PlayerPrefs.Reload();
        }

        public static void SetPlatform(RuntimePlatform platform) { Application.platform = platform; }
    }
}
