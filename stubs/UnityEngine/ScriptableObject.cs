// Stand-in for Unity: ScriptableObject (data assets; the host fills their fields with Engine.Set).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            Cloner.FillSerializedDefaults(asset);
            Engine.Call(asset, "Awake");
            Engine.Call(asset, "OnEnable");
            return asset;
        }
    }
}
