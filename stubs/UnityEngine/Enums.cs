// Stand-in for the small UnityEngine enums the scripts name: HideFlags, RuntimePlatform, NetworkReachability, ForceMode.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        DontSave = 52
    }

    public enum RuntimePlatform
    {
        WindowsEditor = 7, IPhonePlayer = 8, Android = 11
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }

    public enum ForceMode { Force = 0, Acceleration = 5 }
}
