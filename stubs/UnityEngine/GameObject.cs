// Stand-in for Unity: GameObject (activation, tags, layers, components).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        /// components[0] is always the Transform (or the RectTransform that replaced it).
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        /// Meaningful on roots only: the scene the hierarchy is in; 0 means a prefab (outside every scene).
        [NonSerialized] internal int sceneHandle;
        [NonSerialized] internal bool activeSelfFlag = true;

        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer;
        private string tagName = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Engine.ActiveSceneHandle)
        {
        }

        internal GameObject(string name, int sceneHandle)
        {
            this.name = name;
            this.sceneHandle = sceneHandle;
            components.Add(new Transform { owner = this });
            Engine.Register(this);
        }

        public Transform transform => (Transform)components[0];

        public string tag
        {
            get => tagName;
            // Any non-empty string is accepted as a tag here, and null or empty becomes Untagged.
            // Unity rejects a tag that is not defined in the Tag Manager, and its CompareTag and
            // FindGameObjectWithTag also report undefined tags, where this stub only compares
            // strings.
            set => tagName = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public bool CompareTag(string tag) => tagName == tag;

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentTransform)
                {
                    if (!t.owner.activeSelfFlag)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        internal int SceneHandle => transform.root.owner.sceneHandle;

        /// Active in a loaded scene: the objects that get messages and that Find* sees.
        internal bool IsLive => !destroyed && activeInHierarchy && Engine.IsLiveScene(SceneHandle);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }

            bool wasLive = IsLive;
            activeSelfFlag = value;
            Engine.LiveChanged(this, wasLive);
        }

        internal void MoveToScene(int handle)
        {
            bool wasLive = IsLive;
            sceneHandle = handle;
            Engine.LiveChanged(this, wasLive);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.FindLive<GameObject>())
            {
                if (go.tagName == tag)
                {
                    return go;
                }
            }

            return null;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return type.IsInstanceOfType(transform) ? transform : Transform.Replace(this, type);
            }

            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: '" + type.Name + "' is not a component that can be added.");
                return null;
            }

            if (Attribute.IsDefined(type, typeof(DisallowMultipleComponent), true) && Find(type) != null)
            {
                Debug.LogError("Can't add component '" + type.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }

            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type needed = require.m_Type0;
                if (needed != null && !needed.IsAbstract && Find(needed) == null)
                {
                    AddComponent(needed);
                }
            }

            Component component = (Component)Activator.CreateInstance(type, true);
            component.owner = this;
            Cloner.FillSerializedDefaults(component);
            components.Add(component);
            if (IsLive)
            {
                Engine.Awaken(component);
            }

            return component;
        }

        private Component Find(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }

            return null;
        }

        /// T is unconstrained, as in Unity, so interfaces are found too.
        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    return found;
                }
            }

            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parentTransform)
            {
                if (includeInactive || t.owner.activeInHierarchy)
                {
                    T found = t.owner.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        /// Depth first, this object first; without includeInactive an inactive object hides its subtree.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                Collect(this, found, includeInactive);
            }

            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
        {
            foreach (Component c in go.components)
            {
                if (c is T item)
                {
                    found.Add(item);
                }
            }

            foreach (Transform child in go.transform.children)
            {
                if (includeInactive || child.owner.activeSelfFlag)
                {
                    Collect(child.owner, found, includeInactive);
                }
            }
        }
    }
}
