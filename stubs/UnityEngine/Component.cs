// Stand-in for Unity: Component, Behaviour and MonoBehaviour (coroutines).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        /// Lifecycle: Awake ran, OnEnable ran without a matching OnDisable, Start ran.
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool enabledCalled;
        [NonSerialized] internal bool started;

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        public string tag
        {
            get => owner.tag;
            set => owner.tag = value;
        }

        internal override string GetName() => owner != null ? owner.name : base.GetName();

        internal override void SetName(string value)
        {
            if (owner != null)
            {
                owner.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        /// Components that are not Behaviours have no enabled state the engine looks at.
        internal virtual bool EnabledForMessages => true;

        public bool CompareTag(string tag) => owner.CompareTag(tag);

        public T GetComponent<T>() => owner.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);

        public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);

        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// Not [NonSerialized]: Instantiate copies the enabled state, as Unity serializes it.
        private bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }

                enabledFlag = value;
                if (!awoken || owner == null || !owner.IsLive)
                {
                    return;
                }

                if (value && !enabledCalled)
                {
                    enabledCalled = true;
                    Engine.Call(this, "OnEnable");
                }
                else if (!value && enabledCalled)
                {
                    enabledCalled = false;
                    Engine.Call(this, "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => enabledFlag && owner != null && owner.IsLive;

        internal override bool EnabledForMessages => enabledFlag;
    }

    /// <summary>
    /// Coroutines start here only from an IEnumerator; Unity's MonoBehaviour also has
    /// StartCoroutine and StopCoroutine overloads that take a method name as a string, which this
    /// stub does not provide.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        /// Runs the routine to its first yield before returning; an inactive object cannot start one.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }

            if (destroyed || owner == null || !owner.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!", this);
                return null;
            }

            Coroutine coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine?.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopCoroutines(c => c.owner == this && c.routine == routine);
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(c => c.owner == this);
        }
    }
}
