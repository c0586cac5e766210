// Stand-in for UnityEngine.ScriptableObject: data assets, made in code or loaded by Resources.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        /// <summary>Like Unity, the new asset gets Awake and OnEnable at once.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject asset = (ScriptableObject)Activator.CreateInstance(type, true);
            Host.WakeAsset(asset);
            return asset;
        }
    }
}
