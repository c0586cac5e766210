// Stand-in for UnityEngine.UI.Text: a label's text, read by the Host's `show`.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }
}
