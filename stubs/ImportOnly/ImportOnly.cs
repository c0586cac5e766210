// Stand-in for namespaces the game only imports (DOTween, scene management, Android permissions):
// one empty type each so the usings resolve.
namespace DG.Tweening
{
    public static class ImportOnly
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class ImportOnly
    {
    }
}

namespace UnityEngine.Android
{
    public static class ImportOnly
    {
    }
}
