// Stand-in for the post-processing stack's GraphicsUtils: destroys the objects it created.
namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        /// <summary>
        /// Scene objects go at the end of the frame, like Object.Destroy; assets such as Materials
        /// are never in the scene, so they go at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
                return;
            if (obj is GameObject || obj is Component)
                Object.Destroy(obj);
            else
                Object.DestroyImmediate(obj);
        }
    }
}
