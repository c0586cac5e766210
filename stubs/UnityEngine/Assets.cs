// Stand-in for Unity's art assets AudioClip, Sprite and RuntimeAnimatorController: blank placeholders known by name.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal AudioClip() { }
    }

    public class Sprite : Object
    {
        internal Sprite() { }
    }

    public class RuntimeAnimatorController : Object
    {
        internal RuntimeAnimatorController() { }
    }
}
