// Stand-in for UnityEngine.Canvas: a UI root with nothing to draw.
namespace UnityEngine
{
    public class Canvas : Behaviour { }
}
