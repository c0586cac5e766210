// Stand-in for UnityEngine.Camera: renders nothing; main camera lookup by tag and the screen's pixel size.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject gameobj in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera camera = gameobj.GetComponent<Camera>();
                    if (camera != null && camera.enabled)
                        return camera;
                }
                return null;
            }
        }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }
    }
}
