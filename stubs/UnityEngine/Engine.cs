// Stand-in for Unity: the host side (player loop, world, scenes in the build, prefabs, serialized fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// Not Unity's: what the editor, the scene files and the player loop do, for the example and the tests.
    public static class Engine
    {
        internal const int DontDestroySceneHandle = -1;

        /// Every GameObject not yet destroyed, prefabs too, in creation order (the order of messages).
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<string, Action> buildScenes = new Dictionary<string, Action>();
        internal static readonly List<AsyncOperation> pendingAsync = new List<AsyncOperation>();
        internal static string pendingScene;
        private static int nextSceneHandle = 2;
        /// The scene whose build code is running: its objects wake together when it ends.
        private static int buildingHandle;
        private static double fixedAccumulator;
        private static readonly Dictionary<(Type, string, Type), MethodInfo> methods = new Dictionary<(Type, string, Type), MethodInfo>();

        internal static string ActiveSceneName { get; private set; } = "";

        internal static int ActiveSceneHandle { get; private set; } = 1;

        /// Set by Application.Quit.
        public static bool QuitRequested { get; internal set; }

        /// Empties the world: objects (they get OnDisable/OnDestroy), scenes, coroutines, time, input, events.
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parentTransform == null)
                {
                    DestroyNow(go);
                }
            }

            objects.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            buildScenes.Clear();
            pendingAsync.Clear();
            pendingScene = null;
            nextSceneHandle = 2;
            buildingHandle = 0;
            fixedAccumulator = 0;
            ActiveSceneName = "";
            ActiveSceneHandle = 1;
            QuitRequested = false;
            Time.Reset();
            SceneManager.ResetEvents();
            Application.ResetEvents();
            Physics.ResetWorld();
            UnityEngine.InputSystem.InputHost.Reset();
        }

        /// One frame, in Unity's order (see the spec's "Frame order").
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTimeD += deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.timeD += Time.deltaTime;

            UnityEngine.InputSystem.InputHost.BeginFrame();
            LoadPendingScene();

            // Unlike Unity, which clamps a frame's deltaTime to Time.maximumDeltaTime before the
            // fixed-step loop, this stub adds the full scaled deltaTime to the accumulator. A
            // single long Step therefore runs every FixedUpdate pass it covers, with no limit on
            // their number.
            fixedAccumulator += Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                float frameDelta = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                RunStarts();
                RunPhase("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.deltaTime = frameDelta;
            }

            RunStarts();
            RunPhase("Update");
            UnityEngine.AI.NavMeshAgent.TickAll(Time.deltaTime);
            RunCoroutines();
            RunPhase("LateUpdate");
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }

            UnityEngine.InputSystem.InputHost.EndFrame();
        }

        /// Whole frames of deltaTime until the seconds are covered.
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                Step(deltaTime);
            }
        }

        /// A scene in the build: LoadScene runs build, whose objects get Awake/OnEnable together when it returns
        /// (so fields set with Set inside build are in place before Awake, as a scene file's are).
        public static void AddScene(string name, Action build)
        {
            buildScenes[name] = build;
        }

        /// A GameObject outside every scene: no messages, not found by Find*; Instantiate copies it.
        /// Give a parent to build the prefab's children.
        public static GameObject CreatePrefab(string name, Transform parent = null)
        {
            GameObject prefab = new GameObject(name, 0);
            if (parent != null)
            {
                prefab.transform.SetParent(parent, false);
            }

            return prefab;
        }

        /// Sets a field (private ones and those of base classes too) as a scene or asset file would.
        public static void Set(object target, string field, object value)
        {
            FieldInfo info = FindField(target, field);
            Type type = info.FieldType;
            if (value != null && !type.IsInstanceOfType(value))
            {
                MethodInfo implicitCast = type.GetMethod("op_Implicit", new[] { value.GetType() });
                value = implicitCast != null ? implicitCast.Invoke(null, new[] { value })
                    : type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type);
            }

            info.SetValue(target, value);
        }

        public static T Get<T>(object target, string field) => (T)FindField(target, field).GetValue(target);

        private static FieldInfo FindField(object target, string field)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null)
                {
                    return info;
                }
            }

            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// For parts of the stand-in (physics messages): calls the method, with or without the argument,
        /// on every MonoBehaviour of the object, disabled ones too.
        internal static void SendMessage(GameObject go, string method, object arg)
        {
            if (go == null)
            {
                return;
            }

            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour behaviour && !c.destroyed)
                {
                    MethodInfo info = FindMethod(c.GetType(), method, arg == null ? typeof(void) : arg.GetType());
                    if (info != null)
                    {
                        object result = Invoke(info, c, info.GetParameters().Length == 1 ? new[] { arg } : null);
                        if (result is IEnumerator routine)
                        {
                            behaviour.StartCoroutine(routine);
                        }
                    }
                }
            }
        }

        /// Calls a message without arguments (Awake, Update...) if the object's type declares one.
        internal static object Call(object target, string method)
        {
            MethodInfo info = FindMethod(target.GetType(), method, null);
            return info == null ? null : Invoke(info, target, null);
        }

        /// The most derived declaration, private too; an override is found first, so dispatch is as in C#.
        /// argType null: no parameters; otherwise one parameter taking argType (typeof(void): null), or none.
        private static MethodInfo FindMethod(Type type, string name, Type argType)
        {
            if (methods.TryGetValue((type, name, argType), out MethodInfo cached))
            {
                return cached;
            }

            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }

                    ParameterInfo[] parameters = m.GetParameters();
                    if (parameters.Length == 0 && found == null)
                    {
                        found = m;
                    }
                    else if (parameters.Length == 1 && argType != null
                        && (argType == typeof(void) ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsAssignableFrom(argType)))
                    {
                        found = m;
                        break;
                    }
                }
            }

            methods[(type, name, argType)] = found;
            return found;
        }

        private static object Invoke(MethodInfo info, object target, object[] args)
        {
            try
            {
                return info.Invoke(target, args);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception);
                return null;
            }
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static bool IsLiveScene(int handle) => handle != 0 && handle != buildingHandle;

        internal static IEnumerable<T> FindLive<T>() where T : Object
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.IsLive)
                {
                    continue;
                }

                if (go is T match)
                {
                    yield return match;
                }

                foreach (Component c in go.components.ToArray())
                {
                    if (c is T found && !c.destroyed)
                    {
                        yield return found;
                    }
                }
            }
        }

        internal static void LiveChanged(GameObject go, bool wasLive)
        {
            bool isLive = go.IsLive;
            if (!wasLive && isLive)
            {
                Activate(go);
            }
            else if (wasLive && !isLive)
            {
                Deactivate(go);
            }
        }

        /// Awake once (even when disabled), then OnEnable when enabled; component by component.
        internal static void Awaken(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }

            if (!c.destroyed && c.EnabledForMessages && !c.enabledCalled && c.owner.IsLive)
            {
                c.enabledCalled = true;
                Call(c, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!go.IsLive)
                {
                    return;
                }

                if (!c.destroyed)
                {
                    Awaken(c);
                }
            }

            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.owner.activeSelfFlag && child.owner.IsLive)
                {
                    Activate(child.owner);
                }
            }
        }

        /// OnDisable below the object; its behaviours' coroutines stop.
        private static void Deactivate(GameObject go)
        {
            StopCoroutines(c => ReferenceEquals(c.owner.owner, go));
            foreach (Component c in go.components.ToArray())
            {
                if (c.enabledCalled)
                {
                    c.enabledCalled = false;
                    Call(c, "OnDisable");
                }
            }

            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.owner.activeSelfFlag)
                {
                    Deactivate(child.owner);
                }
            }
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && match(c))
                {
                    c.Stop();
                }
            }
        }

        internal static void RequestDestroy(Object obj)
        {
            destroyQueue.Add(obj);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }

            if (obj is GameObject go)
            {
                if (go.IsLive)
                {
                    Deactivate(go);
                }

                Transform[] tree = go.GetComponentsInChildren<Transform>(true);
                foreach (Transform member in tree)
                {
                    foreach (Component c in member.owner.components.ToArray())
                    {
                        if (c.awoken && !c.destroyed)
                        {
                            Call(c, "OnDestroy");
                        }
                    }
                }

                go.transform.parentTransform?.children.Remove(go.transform);
                foreach (Transform member in tree)
                {
                    StopCoroutines(c => ReferenceEquals(c.owner.owner, member.owner));
                    member.owner.destroyed = true;
                    foreach (Component c in member.owner.components)
                    {
                        c.destroyed = true;
                    }

                    objects.Remove(member.owner);
                }
            }
            else if (obj is Component component)
            {
                if (component is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }

                if (component.enabledCalled)
                {
                    component.enabledCalled = false;
                    Call(component, "OnDisable");
                }

                if (component.awoken)
                {
                    Call(component, "OnDestroy");
                }

                StopCoroutines(c => ReferenceEquals(c.owner, component));
                component.owner.components.Remove(component);
                component.destroyed = true;
            }
            else
            {
                Call(obj, "OnDestroy");
                obj.destroyed = true;
            }
        }

        /// Live components in creation order, taken before a phase so that new ones wait for the next.
        private static List<Component> LiveComponents()
        {
            List<Component> live = new List<Component>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.IsLive)
                {
                    live.AddRange(go.components);
                }
            }

            return live;
        }

        private static void RunStarts()
        {
            foreach (Component c in LiveComponents())
            {
                if (!c.started && c.awoken && !c.destroyed && c.EnabledForMessages && c.owner.IsLive)
                {
                    c.started = true;
                    if (Call(c, "Start") is IEnumerator routine && c is MonoBehaviour behaviour)
                    {
                        behaviour.StartCoroutine(routine);
                    }
                }
            }
        }

        private static void RunPhase(string message)
        {
            foreach (Component c in LiveComponents())
            {
                if (c.started && !c.destroyed && c.EnabledForMessages && c.owner.IsLive)
                {
                    Call(c, message);
                }
            }
        }

        /// Passes until nothing more resumes, so a coroutine waiting on one that ends this frame goes on this frame.
        private static void RunCoroutines()
        {
            bool resumed = true;
            while (resumed)
            {
                resumed = false;
                foreach (Coroutine c in coroutines.ToArray())
                {
                    if (c.Ready())
                    {
                        c.Advance();
                        resumed = true;
                    }
                }

                coroutines.RemoveAll(c => c.done);
            }
        }

        internal static bool HasScene(string name) => name != null && buildScenes.ContainsKey(name);

        internal static bool CheckScene(string name)
        {
            if (HasScene(name))
            {
                return true;
            }

            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        private static void LoadPendingScene()
        {
            foreach (AsyncOperation operation in pendingAsync.ToArray())
            {
                // Progress here climbs by a fixed 0.3 each frame and stays at 0.9 until
                // allowSceneActivation is set, and then the scene loads within that frame's Step.
                // In Unity, progress follows the actual loading work rather than a count of
                // frames.
                operation.progress = Math.Min(0.9f, operation.progress + 0.3f);
                if (operation.progress >= 0.9f && operation.allowSceneActivation)
                {
                    pendingAsync.Remove(operation);
                    LoadNow(operation.sceneName);
                    operation.progress = 1f;
                    operation.isDone = true;
                }
            }

            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadNow(name);
            }
        }

        /// Everything not kept by DontDestroyOnLoad goes; the scene's build code runs; its objects wake; sceneLoaded.
        private static void LoadNow(string name)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parentTransform == null && go.sceneHandle == ActiveSceneHandle)
                {
                    DestroyNow(go);
                }
            }

            ActiveSceneName = name;
            ActiveSceneHandle = nextSceneHandle++;
            buildingHandle = ActiveSceneHandle;
            try
            {
                buildScenes[name]?.Invoke();
            }
            finally
            {
                buildingHandle = 0;
            }

            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parentTransform == null && go.sceneHandle == ActiveSceneHandle && go.IsLive)
                {
                    Activate(go);
                }
            }

            SceneManager.RaiseSceneLoaded(SceneManager.GetActiveScene());
        }
    }
}
