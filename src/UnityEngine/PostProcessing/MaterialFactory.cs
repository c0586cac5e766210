/*
 * Caches one Material per shader name, creating it on first request, and destroys every cached
 * material on Dispose.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing
{
    public sealed class MaterialFactory : IDisposable
    {
        Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        /// <summary>
        /// Throws ArgumentException when Shader.Find fails; the name uses the text after the last
        /// slash, so Hidden/Post FX/Bloom gives PostFX - Bloom, and DontSave keeps the material out
        /// of saved scenes.
        /// </summary>
        public Material Get(string shaderName)
        {
            Material material;

            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);

                if (shader == null)
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));

                material = new Material(shader)
                {
                    name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                    hideFlags = HideFlags.DontSave
                };
                m_Materials.Add(shaderName, material);
            }

            return material;
        }

        public void Dispose()
        {
            var enu = m_Materials.GetEnumerator();
            while (enu.MoveNext())
            {
                var material = enu.Current.Value;
                GraphicsUtils.Destroy(material);
            }
            // Clearing after destruction lets Get build fresh materials if the factory is used
            // again.
            m_Materials.Clear();
        }
    }
}
