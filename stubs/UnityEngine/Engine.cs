// Stand-in for the Unity player loop (Unity itself is absent; this class is the stand-in's own): life cycle by reflection,
// coroutines, Invoke, scene loading through scene builders, prefab builders and Instantiate's cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SceneBuilderAttribute : Attribute
    {
        public readonly string Scene;

        public SceneBuilderAttribute(string scene)
        {
            Scene = scene;
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class PrefabBuilderAttribute : Attribute
    {
        public readonly string Path;

        public PrefabBuilderAttribute(string path)
        {
            Path = path;
        }
    }

    public static class Engine
    {
        static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int deferDepth;
        static string pendingLevel;
        static AsyncOperation pendingOperation;

        internal static bool BuildingAsset;

        /// <summary>Exceptions that escaped a script call; Unity logs them and goes on, and so does the stand-in.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static string LoadedLevel { get; private set; } = "";

        public static IEnumerable<string> Scenes
        {
            get { return sceneBuilders.Keys; }
        }

        /// <summary>Registers every [SceneBuilder] and [PrefabBuilder] static method of the assembly.</summary>
        public static void RegisterBuilders(Assembly assembly)
        {
            foreach (MethodInfo method in assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                foreach (SceneBuilderAttribute attribute in method.GetCustomAttributes<SceneBuilderAttribute>())
                    sceneBuilders[attribute.Scene] = (Action)method.CreateDelegate(typeof(Action));
                foreach (PrefabBuilderAttribute attribute in method.GetCustomAttributes<PrefabBuilderAttribute>())
                    prefabBuilders[attribute.Path] = (Func<GameObject>)method.CreateDelegate(typeof(Func<GameObject>));
            }
        }

        /// <summary>Destroys every object, the kept ones too, and sets time and input back to their start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in scene.Where(g => g.transform.parent == null).ToList())
                DestroyNow(go);
            scene.Clear();
            routines.Clear();
            invocations.Clear();
            doomed.Clear();
            prefabs.Clear();
            Exceptions.Clear();
            pendingLevel = null;
            pendingOperation = null;
            LoadedLevel = "";
            Time.Reset();
            Input.Reset();
        }

        /// <summary>Runs one frame: Start, the bodies' motion, Update, Invoke, coroutines, animations, LateUpdate, end of frame, then scene loads and destruction.</summary>
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            RunStarts();
            // Bodies move once per frame by the frame's own delta time. Unity steps physics at a
            // fixed interval and calls FixedUpdate, which is never sent here.
            foreach (Rigidbody body in ActiveComponents<Rigidbody>())
                body.Simulate(Time.deltaTime);
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
                if (behaviour.started && behaviour.isActiveAndEnabled)
                    Call(behaviour, "Update", null, out _);
            RunInvocations();
            ResumeRoutines(false);
            foreach (Animation animation in ActiveComponents<Animation>())
                animation.Advance(Time.deltaTime);
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
                if (behaviour.started && behaviour.isActiveAndEnabled)
                    Call(behaviour, "LateUpdate", null, out _);
            ResumeRoutines(true);
            Input.EndFrame();
            FlushDestroyed(false);
            RunLevelLoad();
        }

        /// <summary>Sends OnApplicationPause(true) to the active scripts, as a device does when the game leaves the foreground.</summary>
        internal static void Pause()
        {
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
                Call(behaviour, "OnApplicationPause", true, out _);
        }

        /// <summary>Runs frames of the given length until the time has passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 30f)
        {
            for (float t = 0f; t < seconds; t += deltaTime)
                Step(deltaTime);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return scene.Where(g => !g.destroyed).ToList();
        }

        static List<MonoBehaviour> ActiveBehaviours()
        {
            return ActiveComponents<MonoBehaviour>();
        }

        static List<T> ActiveComponents<T>() where T : Component
        {
            var found = new List<T>();
            foreach (GameObject go in scene.ToList())
                if (!go.destroyed && go.activeInHierarchy)
                    found.AddRange(go.components.OfType<T>().Where(c => !c.destroyed));
            return found;
        }

        /// <summary>Runs the Start of the behaviours that have not started: input that NGUI sends in an Update comes after them.</summary>
        internal static void RunStarts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                var waiting = ActiveBehaviours().Where(b => !b.started && b.awoken && b.isActiveAndEnabled).ToList();
                if (waiting.Count == 0)
                    return;
                foreach (MonoBehaviour behaviour in waiting)
                {
                    if (behaviour.started || !behaviour.isActiveAndEnabled || behaviour.destroyed)
                        continue;
                    behaviour.started = true;
                    if (Call(behaviour, "Start", null, out _) is IEnumerator routine)
                        StartCoroutine(behaviour, routine, "Start");
                }
            }
        }

        // ----- objects and activation -----

        internal static void Register(GameObject go)
        {
            if (!go.isAsset)
                scene.Add(go);
        }

        internal static Component Attach(GameObject go, Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (needed != null && go.GetComponent(needed) == null)
                        Attach(go, needed);
            var component = (Component)Activator.CreateInstance(type, true);
            FillSerialized(component, 0);
            component.owner = go;
            go.components.Add(component);
            if (!go.isAsset && deferDepth == 0 && go.activeInHierarchy)
                Wake(component);
            return component;
        }

        static void Wake(Component component)
        {
            if (!component.awoken && component.owner.activeInHierarchy)
            {
                component.awoken = true;
                Call(component, "Awake", null, out _);
            }
            if (component is Behaviour behaviour && behaviour.enabledFlag && behaviour.owner.activeInHierarchy && !behaviour.destroyed)
                Call(behaviour, "OnEnable", null, out _);
        }

        static void Activated(GameObject go)
        {
            foreach (Component component in go.components.ToList())
                if (!component.destroyed && go.activeInHierarchy)
                    Wake(component);
        }

        static void Deactivated(GameObject go)
        {
            foreach (Component component in go.components.ToList())
            {
                if (component is Behaviour behaviour && behaviour.enabledFlag && behaviour.awoken)
                    Call(behaviour, "OnDisable", null, out _);
                if (component is MonoBehaviour mono)
                    StopCoroutines(mono, null);
            }
        }

        static void ChangeActivity(Transform top, Action change)
        {
            if (top.gameObject.isAsset || deferDepth > 0)
            {
                change();
                return;
            }
            var tree = top.Descendants().Select(t => t.gameObject).ToList();
            var before = tree.Select(g => g.activeInHierarchy).ToList();
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                bool now = tree[i].activeInHierarchy;
                if (now != before[i] && !tree[i].destroyed)
                {
                    if (now)
                        Activated(tree[i]);
                    else
                        Deactivated(tree[i]);
                }
            }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeFlag != value)
                ChangeActivity(go.transform, () => go.activeFlag = value);
        }

        internal static void Reparent(Transform child, Transform parent, Action change)
        {
            ChangeActivity(child, change);
        }

        internal static void SetEnabled(Behaviour behaviour, bool value)
        {
            if (behaviour.enabledFlag == value)
                return;
            behaviour.enabledFlag = value;
            if (behaviour.owner.isAsset || deferDepth > 0 || !behaviour.owner.activeInHierarchy || !behaviour.awoken)
                return;
            Call(behaviour, value ? "OnEnable" : "OnDisable", null, out _);
        }

        /// <summary>Creates objects without running Awake/OnEnable, then wakes every active one, as a scene load or Instantiate does.</summary>
        public static void Deferred(Action build)
        {
            int first = scene.Count;
            deferDepth++;
            try
            {
                build();
            }
            finally
            {
                deferDepth--;
            }
            if (deferDepth == 0)
                foreach (GameObject go in scene.Skip(first).ToList())
                    if (!go.destroyed && go.activeInHierarchy)
                        Activated(go);
        }

        // ----- destruction -----

        internal static void Destroy(Object obj, float delay)
        {
            if (obj)
                doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void FlushDestroyed(bool all)
        {
            var due = doomed.Where(d => all || d.Value <= Time.time).ToList();
            foreach (var entry in due)
            {
                doomed.Remove(entry);
                DestroyNow(entry.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
            {
                var tree = go.transform.Descendants().Select(t => t.gameObject).ToList();
                foreach (GameObject g in tree)
                    if (g.activeInHierarchy && !g.isAsset)
                        Deactivated(g);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToList())
                    {
                        if (c.awoken)
                            Call(c, "OnDestroy", null, out _);
                        c.destroyed = true;
                    }
                    g.destroyed = true;
                    scene.Remove(g);
                }
                Transform parent = go.transform.parent;
                if (parent != null)
                    parent.children.Remove(go.transform);
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component component)
            {
                if (component is Behaviour behaviour && behaviour.enabledFlag && behaviour.awoken && behaviour.owner.activeInHierarchy)
                    Call(behaviour, "OnDisable", null, out _);
                if (component is MonoBehaviour mono)
                    StopCoroutines(mono, null);
                if (component.awoken)
                    Call(component, "OnDestroy", null, out _);
                component.destroyed = true;
                component.owner.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        // ----- messages -----

        static MethodInfo FindMethod(Type type, string name, bool withArgument)
        {
            var key = (type, name + (withArgument ? "/1" : "/0"));
            if (methods.TryGetValue(key, out MethodInfo found))
                return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                var candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition).ToList();
                found = candidates.FirstOrDefault(m => m.GetParameters().Length == (withArgument ? 1 : 0)) ?? candidates.FirstOrDefault();
            }
            methods[key] = found;
            return found;
        }

        /// <summary>Calls a method by name as Unity's messages do: with the argument, or without one where the method takes none.</summary>
        internal static object Call(object target, string name, object argument, out bool found)
        {
            MethodInfo method = FindMethod(target.GetType(), name, argument != null);
            // As Unity does, an argument that the method cannot take goes to its overload without parameters.
            if (method != null && argument != null && method.GetParameters().Length == 1 && !method.GetParameters()[0].ParameterType.IsInstanceOfType(argument))
                method = FindMethod(target.GetType(), name, false);
            found = method != null;
            if (method == null)
                return null;
            object[] arguments = new object[method.GetParameters().Length];
            if (arguments.Length == 1)
            {
                Type parameterType = method.GetParameters()[0].ParameterType;
                arguments[0] = argument ?? (parameterType.IsValueType ? Activator.CreateInstance(parameterType) : null);
            }
            try
            {
                return method.Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
                return null;
            }
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static bool SendMessage(GameObject go, string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (Component component in go.components.ToList())
            {
                if (!(component is MonoBehaviour) || component.destroyed)
                    continue;
                object result = Call(component, methodName, value, out bool found);
                any |= found;
                if (result is IEnumerator routine && go.activeInHierarchy)
                    StartCoroutine((MonoBehaviour)component, routine, methodName);
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver! (" + go.name + ")");
            return any;
        }

        internal static void SendAnimationEvent(GameObject go, AnimationEvent evt)
        {
            bool any = false;
            foreach (Component component in go.components.OfType<MonoBehaviour>().ToList())
            {
                MethodInfo method = FindMethod(component.GetType(), evt.functionName, true);
                if (method == null)
                    continue;
                any = true;
                Type parameter = method.GetParameters().FirstOrDefault()?.ParameterType;
                object argument = parameter == typeof(AnimationEvent) ? evt : parameter == typeof(string) ? evt.stringParameter
                    : parameter == typeof(float) ? evt.floatParameter : parameter == typeof(int) ? evt.intParameter
                    : parameter != null && parameter.IsEnum ? Enum.ToObject(parameter, evt.intParameter) : (object)evt.objectReferenceParameter;
                Call(component, evt.functionName, argument, out _);
            }
            if (!any)
                Debug.LogError("AnimationEvent " + evt.functionName + " has no receiver! (" + go.name + ")");
        }

        // ----- coroutines and Invoke -----

        sealed class Routine
        {
            public MonoBehaviour Owner;
            public string Method;
            public IEnumerator Root;
            public Coroutine Handle;
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public object Waiting;
            public float ResumeAt;
        }

        sealed class Invocation
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
            public float Repeat;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method = null)
        {
            if (routine == null)
                return null;
            var handle = new Coroutine();
            if (!owner.gameObject.activeInHierarchy)
            {
                // Unity logs this message as an error, not a warning.
                Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                handle.done = true;
                return handle;
            }
            var r = new Routine { Owner = owner, Method = method, Root = routine, Handle = handle };
            r.Stack.Push(routine);
            routines.Add(r);
            Advance(r);
            return handle;
        }

        internal static void StopCoroutines(MonoBehaviour owner, object which)
        {
            foreach (Routine r in routines.Where(r => r.Owner == (object)owner).ToList())
            {
                if (which == null || which.Equals(r.Method) || which == r.Root || which == r.Handle)
                    Finish(r);
            }
        }

        static void Finish(Routine r)
        {
            routines.Remove(r);
            r.Handle.done = true;
        }

        static bool Ready(Routine r, bool endOfFrame)
        {
            if (r.Waiting is WaitForEndOfFrame)
                return endOfFrame;
            if (endOfFrame)
                return false;
            switch (r.Waiting)
            {
                case WaitForSeconds _:
                    return Time.time >= r.ResumeAt;
                case Coroutine c:
                    return c.done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        static void ResumeRoutines(bool endOfFrame)
        {
            foreach (Routine r in routines.ToList())
            {
                if (!routines.Contains(r))
                    continue;
                if (!r.Owner || !r.Owner.gameObject.activeInHierarchy)
                {
                    Finish(r);
                    continue;
                }
                if (Ready(r, endOfFrame))
                    Advance(r);
            }
        }

        static void Advance(Routine r)
        {
            while (r.Stack.Count > 0)
            {
                IEnumerator top = r.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    Finish(r);
                    return;
                }
                if (!routines.Contains(r))
                    return;
                if (!more)
                {
                    r.Stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    r.Stack.Push(nested);
                    continue;
                }
                if (current is Coroutine c && c.done || current is AsyncOperation op && op.isDone)
                    continue;
                r.Waiting = current;
                if (current is WaitForSeconds wait)
                    r.ResumeAt = Time.time + wait.seconds;
                return;
            }
            Finish(r);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invocations.Add(new Invocation { Owner = owner, Method = method, Due = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invocations.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invocations.Any(i => i.Owner == (object)owner && i.Method == method);
        }

        static void RunInvocations()
        {
            foreach (Invocation i in invocations.Where(i => i.Due <= Time.time).ToList())
            {
                if (!i.Owner)
                {
                    invocations.Remove(i);
                    continue;
                }
                if (i.Repeat > 0f)
                    i.Due += i.Repeat;
                else
                    invocations.Remove(i);
                Call(i.Owner, i.Method, null, out _);
            }
        }

        // ----- scenes -----

        internal static bool HasScene(string name)
        {
            return sceneBuilders.ContainsKey(name);
        }

        internal static void QueueLevel(string name, AsyncOperation operation)
        {
            pendingLevel = name;
            pendingOperation = operation;
        }

        static void RunLevelLoad()
        {
            if (pendingLevel == null)
                return;
            if (pendingOperation != null)
            {
                pendingOperation.progress = 0.9f;
                if (!pendingOperation.allowSceneActivation)
                    return;
            }
            string name = pendingLevel;
            AsyncOperation operation = pendingOperation;
            pendingLevel = null;
            pendingOperation = null;
            LoadScene(name);
            if (operation != null)
            {
                operation.progress = 1f;
                operation.isDone = true;
            }
        }

        /// <summary>Replaces the scene at once: destroys what is not kept on load and runs the scene's builder; what its Awake destroys is gone before the first frame.</summary>
        public static void LoadScene(string name)
        {
            FlushDestroyed(true);
            foreach (GameObject go in scene.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList())
                DestroyNow(go);
            var kept = scene.ToList();
            // prefabs are built again for the new scene, with the strings of the language now chosen
            prefabs.Clear();
            LoadedLevel = name;
            Time.LevelLoaded();
            // An unknown name gives an empty scene and a warning. Unity logs an error and loads no
            // scene.
            if (sceneBuilders.TryGetValue(name, out Action build))
                Deferred(build);
            else
                Debug.LogWarning("Scene '" + name + "' has no builder; it is empty");
            FlushDestroyed(false);
            // Each kept object gets 0 as its level argument. Unity passes the build index of the
            // scene just loaded.
            foreach (GameObject go in kept.Where(g => !g.destroyed && g.activeInHierarchy))
                SendMessage(go, "OnLevelWasLoaded", 0, SendMessageOptions.DontRequireReceiver);
        }

        // ----- prefabs and Instantiate -----

        internal static Object LoadPrefab(string path)
        {
            if (prefabs.TryGetValue(path, out Object cached) && cached)
                return cached;
            if (!prefabBuilders.TryGetValue(path, out Func<GameObject> build))
                return null;
            bool wasBuilding = BuildingAsset;
            BuildingAsset = true;
            try
            {
                GameObject template = build();
                template.name = path.Substring(path.LastIndexOf('/') + 1);
                prefabs[path] = template;
                return template;
            }
            finally
            {
                BuildingAsset = wasBuilding;
            }
        }

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)CopyObject(original, map, true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject root = null;
            Deferred(() =>
            {
                root = CloneTree(source, map);
                root.name = source.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform))
                        CopyFields(from, pair.Value, map, IsStandIn(from.GetType()));
                if (position.HasValue)
                    root.transform.position = position.Value;
                if (rotation.HasValue)
                    root.transform.rotation = rotation.Value;
                // The copy's root is always made active here. Unity's Instantiate keeps the
                // original's active state, so an inactive original gives an inactive clone.
                root.activeFlag = true;
            });
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            copy.activeFlag = source.activeFlag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components.Where(c => !(c is Transform)))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.owner = copy;
                if (clone is Behaviour b)
                    b.enabledFlag = ((Behaviour)component).enabledFlag;
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        static bool IsStandIn(Type type)
        {
            return type.Assembly == typeof(Engine).Assembly;
        }

        static readonly HashSet<string> engineFields = new HashSet<string> { "owner", "awoken", "started", "enabledFlag", "destroyed", "instanceId" };

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!(t.Assembly == typeof(Engine).Assembly && t.Namespace == "UnityEngine" && typeof(Object).IsAssignableFrom(t) && engineFields.Contains(f.Name)))
                        yield return f;
        }

        /// <summary>As Unity's serialiser does, gives serialised fields that are null an empty value: "" for a
        /// string, an empty array or list, a new instance of a serialisable class (to a depth of 7).</summary>
        internal static void FillSerialized(object target, int depth)
        {
            // Unity's serializer stops at a nesting depth of 10, so its fields go deeper than this
            // filling does.
            if (depth > 7 || IsStandIn(target.GetType()))
                return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (!Serialized(f) || f.GetValue(target) != null)
                    continue;
                Type type = f.FieldType;
                object value = null;
                if (type == typeof(string))
                    value = "";
                else if (type.IsArray && type.GetArrayRank() == 1)
                    value = Array.CreateInstance(type.GetElementType(), 0);
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    value = Activator.CreateInstance(type);
                else if (type.IsClass && !type.IsAbstract && !type.IsGenericType && type.IsSerializable && !typeof(Object).IsAssignableFrom(type)
                    && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(type, true);
                    FillSerialized(value, depth + 1);
                }
                if (value != null)
                    f.SetValue(target, value);
            }
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                return false;
            return f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, bool all)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
                if (all ? !typeof(Delegate).IsAssignableFrom(f.FieldType) : Serialized(f))
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
            if (from is Object o && !(from is Component))
                ((Object)to).name = o.name;
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
                return value;
            // Two fields that share one serialisable class instance still share one copy here.
            // Unity's serializer stores a plain serialisable class by value, so without
            // SerializeReference each field gets its own copy.
            if (map.TryGetValue(value, out object mapped))
                return mapped;
            if (value is Object)
                return value;
            Type type = value.GetType();
            if (type.IsValueType)
                return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in list)
                    copy.Add(CopyValue(item, map));
                return copy;
            }
            // Unity does not serialise dictionaries, so its Instantiate leaves such a field as the
            // constructor made it. Here a public dictionary field is copied entry by entry.
            if (value is IDictionary dictionary && type.IsGenericType)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (DictionaryEntry entry in dictionary)
                    copy[entry.Key] = CopyValue(entry.Value, map);
                return copy;
            }
            if (type.IsSerializable)
                return CopyObject(value, map, false);
            return value;
        }

        static object CopyObject(object value, Dictionary<object, object> map, bool all)
        {
            Type type = value.GetType();
            object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            map[value] = copy;
            CopyFields(value, copy, map, all || IsStandIn(value.GetType()));
            if (copy is Object o && !(copy is Component))
                o.destroyed = false;
            return copy;
        }
    }
}
