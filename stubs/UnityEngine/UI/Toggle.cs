// Stand-in for UnityEngine.UI.Toggle: an on/off box's state.
namespace UnityEngine.UI
{
    public class Toggle : Behaviour
    {
        public bool isOn;
    }
}
