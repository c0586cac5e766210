// Stand-in for UnityEngine.Material: a shader and its float properties, no rendering.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        // For placeholders made by Resources.
        internal Material() { }

        public Material(Shader shader) { this.shader = shader; name = ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<int, float> pair in source.floats)
                floats[pair.Key] = pair.Value;
        }

        public void SetFloat(int iNameId, float fValue) { floats[iNameId] = fValue; }
        public float GetFloat(string strName) { return GetFloat(Shader.PropertyToID(strName)); }

        /// <summary>"name=value" for each float set, for the host's show.</summary>
        internal IEnumerable<string> FloatValues()
        {
            foreach (KeyValuePair<int, float> pair in floats)
                // Adding 0 turns a negative zero into 0 for printing.
                yield return Shader.PropertyName(pair.Key) + "=" + (pair.Value + 0f).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
        }

        public float GetFloat(int iNameId)
        {
            float fValue;
            return floats.TryGetValue(iNameId, out fValue) ? fValue : 0f;
        }
    }
}
