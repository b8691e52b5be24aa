// Stand-in for Unity's player loop and scene manager: lifecycle messages, coroutines, the async context and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Sends Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable and OnDestroy to
    /// behaviours in creation order, as Unity does.
    /// </summary>
    internal static class Lifecycle
    {
        internal static readonly List<Behaviour> All = new List<Behaviour>();
        static readonly HashSet<Behaviour> awoken = new HashSet<Behaviour>();
        static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();
        static readonly List<(Behaviour owner, IEnumerator routine)> coroutines = new List<(Behaviour, IEnumerator)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static bool HasAwoken(Behaviour b) => awoken.Contains(b);

        internal static void Reset()
        {
            All.Clear();
            awoken.Clear();
            started.Clear();
            coroutines.Clear();
        }

        internal static void Created(Component component)
        {
            if (component is Behaviour b)
            {
                All.Add(b);
                if (SceneManager.building == null && b.gameObject.activeInHierarchy)
                    Awaken(b);
            }
        }

        /// <summary>Runs Awake and OnEnable for the behaviours of a scene that was just built.</summary>
        internal static void SceneBuilt(Scene scene)
        {
            foreach (Behaviour b in All.ToList())
                if (!b.destroyed && b.gameObject.scene == scene && b.gameObject.activeInHierarchy && !awoken.Contains(b))
                    Awaken(b);
        }

        static void Awaken(Behaviour b)
        {
            awoken.Add(b);
            Call(b, "Awake");
            if (b.enabled && b.gameObject.activeInHierarchy && !b.destroyed)
                Call(b, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (Behaviour b in Below(go).ToList())
            {
                if (active && !awoken.Contains(b))
                    Awaken(b);
                else if (awoken.Contains(b) && b.enabled)
                    Call(b, active ? "OnEnable" : "OnDisable");
            }
        }

        /// <summary>The behaviours of go and of its children that are active with it.</summary>
        static IEnumerable<Behaviour> Below(GameObject go)
        {
            foreach (Component c in go.components.ToList())
                if (c is Behaviour b && !b.destroyed)
                    yield return b;
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf)
                    foreach (Behaviour b in Below(child.gameObject))
                        yield return b;
        }

        internal static void Destroyed(Component component)
        {
            if (component is Behaviour b)
            {
                if (awoken.Contains(b))
                {
                    if (b.enabled && b.gameObject.activeInHierarchy)
                        Call(b, "OnDisable");
                    Call(b, "OnDestroy");
                }
                All.Remove(b);
                awoken.Remove(b);
                started.Remove(b);
            }
        }

        internal static void StartCoroutine(Behaviour owner, IEnumerator routine)
        {
            if (Step(owner, routine))
                coroutines.Add((owner, routine));
        }

        static bool Step(Behaviour owner, IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }
        }

        internal static void Frame()
        {
            List<Behaviour> snapshot = All.ToList();
            foreach (Behaviour b in snapshot)
            {
                if (!b.destroyed && !started.Contains(b) && awoken.Contains(b) && b.isActiveAndEnabled)
                {
                    started.Add(b);
                    if (Call(b, "Start") is IEnumerator routine)
                        StartCoroutine(b, routine);
                }
            }
            // FixedUpdate runs exactly once per frame, just before Update; Unity runs it on a
            // fixed timestep, so a frame may get no calls or several.
            Each(snapshot, "FixedUpdate");
            Each(snapshot, "Update");
            PlayerSynchronizationContext.Instance.Drain();
            foreach (var (owner, routine) in coroutines.ToList())
            {
                // Each live coroutine advances one step per frame, after Update, whatever it
                // yielded; Unity honours yielded wait instructions and resumes the coroutine only
                // when the wait is over.
                if (owner.destroyed || !owner.gameObject.activeInHierarchy || !Step(owner, routine))
                    coroutines.Remove((owner, routine));
            }
            Each(snapshot, "LateUpdate");
        }

        static void Each(List<Behaviour> snapshot, string message)
        {
            foreach (Behaviour b in snapshot)
                if (!b.destroyed && started.Contains(b) && b.isActiveAndEnabled)
                    Call(b, message);
        }

        internal static object Call(Behaviour b, string message)
        {
            MethodInfo method = Find(b.GetType(), message);
            if (method == null)
                return null;
            try
            {
                return method.Invoke(b, null);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
                return null;
            }
        }

        static MethodInfo Find(Type type, string message)
        {
            if (methods.TryGetValue((type, message), out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null)
                    break;
            }
            methods[(type, message)] = found;
            return found;
        }
    }

    /// <summary>
    /// Runs async continuations on the player loop, once a frame, as Unity's context does.
    /// </summary>
    internal sealed class PlayerSynchronizationContext : SynchronizationContext
    {
        internal static readonly PlayerSynchronizationContext Instance = new PlayerSynchronizationContext();
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
                queue.Enqueue((d, state));
        }

        /// <summary>
        /// The callback runs at once on the calling thread; Unity's context does this only on the
        /// main thread, and from other threads it queues the work and blocks until the player loop
        /// runs it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);

        internal void Clear()
        {
            lock (queue)
                queue.Clear();
        }

        internal void Drain()
        {
            (SendOrPostCallback, object)[] work;
            lock (queue)
            {
                work = queue.ToArray();
                queue.Clear();
            }
            foreach (var (callback, state) in work)
            {
                try
                {
                    callback(state);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    internal sealed class SceneData
    {
        internal string name;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name => data?.name;
        public bool isLoaded => data != null && SceneManager.loaded.Contains(data);
        public GameObject[] GetRootGameObjects() => data.roots.ToArray();

        internal IEnumerable<GameObject> AllObjects()
        {
            foreach (GameObject root in data.roots.ToList())
                foreach (GameObject go in Walk(root))
                    yield return go;
        }

        static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
                foreach (GameObject below in Walk(child.gameObject))
                    yield return below;
        }

        public static bool operator ==(Scene a, Scene b) => ReferenceEquals(a.data, b.data);
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public override bool Equals(object obj) => obj is Scene s && s == this;
        public override int GetHashCode() => data == null ? 0 : data.GetHashCode();
        public override string ToString() => name;
    }

    public sealed class AsyncOperation
    {
        /// <summary>
        /// Always true, because every load and unload here finishes before the call returns; Unity
        /// reports done only once the work has finished over later frames.
        /// </summary>
        public bool isDone => true;
    }

    public static class SceneManager
    {
        internal static readonly List<SceneData> loaded = new List<SceneData>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static SceneData building;
        static SceneData active;

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);
        public static Scene GetActiveScene() => new Scene(active);
        internal static IEnumerable<Scene> LoadedScenes => loaded.ToList().Select(s => new Scene(s));

        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(s => s.name == name));

        /// <summary>Scenes are built by the functions the player registers under their names.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!builders.TryGetValue(sceneName, out Action build))
                throw new ArgumentException($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
            if (mode == LoadSceneMode.Single)
                foreach (SceneData data in loaded.ToList())
                    Unload(data);

            SceneData scene = new SceneData { name = sceneName };
            loaded.Add(scene);
            active ??= scene;
            SceneData outer = building;
            building = scene;
            try
            {
                // The scene is built and its behaviours are awoken before LoadScene returns;
                // Unity's LoadScene finishes loading only in the next frame.
                build();
            }
            finally
            {
                building = outer;
            }
            Lifecycle.SceneBuilt(new Scene(scene));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.data != null)
                Unload(scene.data);
            return new AsyncOperation();
        }

        static void Unload(SceneData data)
        {
            foreach (GameObject root in data.roots.ToList())
                root.DestroyNow();
            loaded.Remove(data);
            if (active == data)
                active = loaded.FirstOrDefault();
        }

        internal static Scene SceneForNewObjects()
        {
            if (building == null && active == null)
            {
                active = new SceneData { name = "Untitled" };
                loaded.Add(active);
            }
            return new Scene(building ?? active);
        }

        internal static void Reset()
        {
            foreach (SceneData data in loaded.ToList())
                Unload(data);
            loaded.Clear();
            active = null;
            building = null;
        }
    }
}
