// Stand-in for UnityEngine.Renderer: draws nothing; holds its material, cloned on first .material get as in Unity.
namespace UnityEngine
{
    public class Renderer : Component
    {
        // Prefab key for the material: "m_Material".
        [SerializeField] Material m_Material;
        bool bOwnsInstance;

        public Material sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; bOwnsInstance = false; }
        }

        // The first get gives this renderer its own copy, so changing it leaves other users alone.
        public Material material
        {
            get
            {
                if (m_Material != null && !bOwnsInstance)
                {
                    m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    bOwnsInstance = true;
                }
                return m_Material;
            }
            set { sharedMaterial = value; }
        }
    }
}
