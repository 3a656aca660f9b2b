// Stand-in for Unity: Object (the base of everything the engine owns), with Instantiate, Destroy and Find*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None,
    }

    public class Object
    {
        [NonSerialized] private string objectName = "";
        /// Set when the object is really gone (end of frame); from then on it compares equal to null.
        [NonSerialized] internal bool destroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objectName;

        internal virtual void SetName(string value)
        {
            objectName = value ?? "";
        }

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        /// <summary>
        /// Hashes by reference, where Unity returns the instance id; either way the hash stays the
        /// same after the object is destroyed.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object
        {
            Transform source = (original as GameObject)?.transform ?? (original as Component)?.transform;
            return source == null ? Instantiate(original, default, default) : Instantiate(original, source.position, source.rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            return (T)Cloner.Instantiate(original, position, rotation);
        }

        /// The object goes at the end of the frame (OnDisable, OnDestroy); until then it is still there.
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Engine.RequestDestroy(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null)
            {
                return;
            }

            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }

            go.MoveToScene(Engine.DontDestroySceneHandle);
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (T found in Engine.FindLive<T>())
            {
                return found;
            }

            return null;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return new List<T>(Engine.FindLive<T>()).ToArray();
        }
    }

    /// Instantiate's copy: new component instances whose serialized fields are copied; references
    /// into the copied hierarchy are pointed at the copies.
    internal static class Cloner
    {
        private const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly object Skip = new object();

        internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is ScriptableObject)
            {
                Object asset = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, asset, map, 0);
                asset.name = original.name + "(Clone)";
                return asset;
            }

            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject copy = CloneStructure(source, null, map);
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component component)
                {
                    CopyFields(component, pair.Value, map, 0);
                }
            }

            copy.name = source.name + "(Clone)";
            copy.sceneHandle = Engine.ActiveSceneHandle;
            copy.transform.SetPositionAndRotation(position, rotation);
            if (copy.IsLive)
            {
                Engine.Activate(copy);
            }

            return (Object)map[original];
        }

        private static GameObject CloneStructure(GameObject source, Transform parentCopy, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name, 0);
            copy.activeSelfFlag = source.activeSelfFlag;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            foreach (Component component in source.components)
            {
                if (component.destroyed)
                {
                    continue;
                }

                Component clone;
                if (component is Transform)
                {
                    clone = copy.AddComponent(component.GetType());
                }
                else
                {
                    clone = (Component)Activator.CreateInstance(component.GetType(), true);
                    clone.owner = copy;
                    copy.components.Add(clone);
                }

                map[component] = clone;
            }

            if (parentCopy != null)
            {
                copy.transform.parentTransform = parentCopy;
                parentCopy.children.Add(copy.transform);
            }

            foreach (Transform child in source.transform.children)
            {
                CloneStructure(child.owner, copy.transform, map);
            }

            return copy;
        }

        /// The stand-in's own types copy every field not marked [NonSerialized]; the game's types
        /// copy what Unity serializes: public or [SerializeField], not readonly. Delegates and values
        /// that cannot be copied (dictionaries, sets...) keep the new instance's own initial value.
        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            for (Type type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in type.GetFields(Fields))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }

                    if (!engineType && (field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false))))
                    {
                        continue;
                    }

                    object value = CopyValue(field.GetValue(source), map, depth);
                    if (value != Skip)
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        /// Unity's serializer never leaves a serialized field of a [Serializable] class, an array or a
        /// list null on a script: a fresh component gets empty ones where its initializers gave none.
        internal static void FillSerializedDefaults(object component)
        {
            for (Type type = component.GetType(); type != null && type.Assembly != typeof(Object).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Fields))
                {
                    Type fieldType = field.FieldType;
                    if (field.IsInitOnly || field.GetValue(component) != null || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
                    {
                        continue;
                    }

                    if (fieldType.IsArray)
                    {
                        field.SetValue(component, Array.CreateInstance(fieldType.GetElementType(), 0));
                    }
                    else if ((fieldType.IsDefined(typeof(SerializableAttribute), false) || fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
                        && !typeof(Object).IsAssignableFrom(fieldType) && !fieldType.IsAbstract && !fieldType.IsInterface && fieldType != typeof(string)
                        && fieldType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        field.SetValue(component, Activator.CreateInstance(fieldType, true));
                    }
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }

            if (value is Object asset)
            {
                return map.TryGetValue(asset, out object copy) ? copy : asset;
            }

            Type type = value.GetType();
            // A struct is copied whole here, including fields Unity would not serialize. A struct
            // field without [Serializable] also carries its value to the clone, where Unity's
            // clone keeps only what the field initializer gives.
            if (type.IsValueType || value is string)
            {
                return value;
            }

            if (depth > 10)
            {
                return Skip;
            }

            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = CopyValue(array.GetValue(i), map, depth + 1);
                    copy.SetValue(item == Skip ? null : item, i);
                }

                return copy;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object itemCopy = CopyValue(item, map, depth + 1);
                    copy.Add(itemCopy == Skip ? null : itemCopy);
                }

                return copy;
            }

            bool serializable = type.IsDefined(typeof(SerializableAttribute), false) && type.Namespace?.StartsWith("System") != true;
            if ((serializable || type.Assembly == typeof(Object).Assembly)
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }

            return Skip;
        }
    }
}
