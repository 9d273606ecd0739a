// Stand-in for the Unity engine's player loop (not Unity's code). It runs scripts as Unity does: Awake/OnEnable when
// a component becomes active, Start before the first Update, Update in DefaultExecutionOrder order (only
// [ExecuteAlways]/[ExecuteInEditMode] scripts in edit mode), coroutines, InvokeRepeating, scene loads, deferred
// Destroy, then OnDrawGizmos and OnRenderObject. Its public members are what Unity itself would drive: they are
// called only by the example (the host program) and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandInEngine
    {
        /// <summary>
        /// This stub advances every frame by exactly 1/60 s, whatever time really passed, whereas
        /// Unity uses the measured frame time.
        /// </summary>
        public const float FrameStep = 1f / 60f;

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<RepeatingInvoke> invokes = new List<RepeatingInvoke>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static readonly List<Scene> loadedScenes = new List<Scene>();
        static readonly List<(AsyncOperation operation, string scene, bool load)> sceneOperations = new List<(AsyncOperation, string, bool)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysNextFrame = new HashSet<KeyCode>();
        static List<Component> deferredActivation;
        static Scene loadingScene;
        static int sceneHandles;

        /// <summary>The draws of the last frame, in order.</summary>
        public static readonly List<DrawCall> Draws = new List<DrawCall>();

        /// <summary>Everything the scripts logged (Debug.Log*, and exceptions that Unity would log), in order.</summary>
        public static readonly List<string> Log = new List<string>();

        internal static Scene SceneForNewObjects => loadingScene.IsValid() ? loadingScene : loadedScenes.FirstOrDefault();

        internal static IEnumerable<Component> AllComponents() => gameObjects.SelectMany(g => g.components).Where(c => !c.destroyed);

        /// <summary>Play mode (true, the default) or edit mode, as Application.isPlaying reports it.</summary>
        public static void SetPlaying(bool playing) => Application.isPlaying = playing;

        public static void RegisterScene(string name, Action build) => sceneBuilders[name] = build;

        /// <summary>Loads a registered scene at once, as the player loads its first scene.</summary>
        public static Scene LoadScene(string name)
        {
            if (!sceneBuilders.TryGetValue(name, out var build))
                throw new ArgumentException($"Scene '{name}' is not registered");
            var scene = new Scene(name, ++sceneHandles);
            loadedScenes.Add(scene);
            loadingScene = scene;
            deferredActivation = new List<Component>();
            try
            {
                build();
            }
            finally
            {
                loadingScene = default;
                var toActivate = deferredActivation;
                deferredActivation = null;
                foreach (var component in toActivate.Where(c => !c.destroyed && c.gameObject.activeInHierarchy))
                    Activate(component);
            }
            return scene;
        }

        /// <summary>The key counts as pressed (Input.GetKeyDown) during the next frame.</summary>
        public static void PressKey(KeyCode key) => keysNextFrame.Add(key);

        public static void RunFrame()
        {
            Time.Advance(FrameStep);
            keysDown.Clear();
            keysDown.UnionWith(keysNextFrame);
            keysNextFrame.Clear();

            var waiting = coroutines.ToList(); // Those started this frame wait for the next one.
            var behaviours = Running(true);
            foreach (var behaviour in behaviours.Where(b => !b.started && b.isActiveAndEnabled))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (var behaviour in behaviours.Where(b => b.started && b.isActiveAndEnabled))
                Send(behaviour, "Update");

            if (Application.isPlaying)
            {
                RunInvokes();
                foreach (var coroutine in waiting)
                    Step(coroutine);
            }
            RunSceneOperations();
            foreach (var obj in destroyQueue.ToList())
                DestroyNow(obj);
            destroyQueue.Clear();

            Draws.Clear();
            foreach (var behaviour in Running(false))
                Send(behaviour, "OnDrawGizmos");
            foreach (var behaviour in Running(true))
                Send(behaviour, "OnRenderObject");
        }

        /// <summary>Destroys every object and forgets all state, as a new player would start.</summary>
        public static void Reset()
        {
            // A script's OnDisable or OnDestroy may create objects again: they go too.
            while (gameObjects.Count > 0)
                DestroyNow(gameObjects.Last(g => g.transform.parent == null));
            invokes.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            loadedScenes.Clear();
            sceneOperations.Clear();
            keysDown.Clear();
            keysNextFrame.Clear();
            Draws.Clear();
            Log.Clear();
            Shader.ClearGlobals();
            Time.Reset();
            Application.isPlaying = true;
            QualitySettings.vSyncCount = 1;
        }

        static List<MonoBehaviour> Running(bool onlyEligible) => AllComponents().OfType<MonoBehaviour>()
            .Where(b => b.isActiveAndEnabled && (!onlyEligible || Eligible(b)))
            .OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0)
            .ToList();

        static bool Eligible(Behaviour behaviour) => Application.isPlaying ||
            behaviour.GetType().IsDefined(typeof(ExecuteAlways), false) || behaviour.GetType().IsDefined(typeof(ExecuteInEditMode), false);

        internal static void Activate(Component component)
        {
            if (deferredActivation != null)
            {
                deferredActivation.Add(component);
                return;
            }
            if (!(component is MonoBehaviour behaviour) || !Eligible(behaviour))
                return;
            if (!behaviour.awake)
            {
                behaviour.awake = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.destroyed)
                Send(behaviour, "OnEnable");
        }

        internal static void ActiveChanged(GameObject gameObject, bool active)
        {
            foreach (var component in gameObject.components.ToList())
            {
                if (active)
                    Activate(component);
                else if (component is Behaviour behaviour && behaviour.awake && behaviour.enabled)
                    Send(behaviour, "OnDisable");
            }
            foreach (var child in gameObject.transform.children.Where(c => c.gameObject.activeSelf).ToList())
                ActiveChanged(child.gameObject, active);
        }

        // Calls a script's message method, if it has one; an exception is logged, as Unity logs it.
        internal static void Send(Component target, string message)
        {
            var type = target.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            if (method == null)
                return;
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
        }

        /// <summary>
        /// This stub keeps only the exception type and message, whereas Unity's log also holds the
        /// stack trace.
        /// </summary>
        static void LogException(Exception e) => Log.Add($"Exception: {e.GetType().Name}: {e.Message}");

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            if (Step(coroutine))
                coroutines.Add(coroutine);
            return coroutine;
        }

        // Runs a coroutine until it waits; false once it has ended.
        static bool Step(Coroutine coroutine)
        {
            var stack = coroutine.stack;
            if (coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy)
                stack.Clear();
            while (stack.Count > 0)
            {
                bool more;
                try
                {
                    more = stack.Peek().MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    stack.Clear();
                    break;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                // In this stub only a yielded IEnumerator runs as a nested routine, and any other
                // value, null or a YieldInstruction such as WaitForSeconds, resumes on the next
                // frame; Unity waits as the instruction says.
                if (stack.Peek().Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                return true;
            }
            coroutines.Remove(coroutine);
            return false;
        }

        internal sealed class RepeatingInvoke
        {
            public MonoBehaviour target;
            public string method;
            public float next, rate;
        }

        static void RunInvokes()
        {
            invokes.RemoveAll(i => i.target.destroyed);
            foreach (var invoke in invokes.ToList())
            {
                while (Time.time >= invoke.next && !invoke.target.destroyed)
                {
                    Send(invoke.target, invoke.method);
                    invoke.next += Math.Max(invoke.rate, FrameStep);
                }
            }
        }

        internal static AsyncOperation QueueSceneOperation(string scene, bool load)
        {
            var operation = new AsyncOperation();
            sceneOperations.Add((operation, scene, load));
            return operation;
        }

        static void RunSceneOperations()
        {
            var operations = sceneOperations.ToList();
            sceneOperations.Clear();
            foreach (var (operation, sceneName, load) in operations)
            {
                if (load)
                {
                    LoadScene(sceneName);
                }
                else
                {
                    var scene = SceneManager.GetSceneByName(sceneName);
                    if (!scene.IsValid())
                        continue;
                    foreach (var root in scene.GetRootGameObjects())
                        DestroyNow(root);
                    loadedScenes.Remove(scene);
                }
                operation.Complete();
            }
        }

        internal static void DestroyLater(Object obj)
        {
            if (!(obj is null) && !destroyQueue.Contains(obj))
                destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed)
                return;
            if (obj is GameObject gameObject)
            {
                foreach (var child in gameObject.transform.children.ToList())
                    DestroyNow(child.gameObject);
                foreach (var component in gameObject.components)
                    DestroyComponent(component);
                gameObject.destroyed = true;
                gameObject.transform.SetParent(null, false);
                gameObjects.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        static void DestroyComponent(Component component)
        {
            if (component is Behaviour behaviour && behaviour.awake)
            {
                if (behaviour.enabled && component.gameObject.activeInHierarchy)
                    Send(behaviour, "OnDisable");
                Send(behaviour, "OnDestroy");
            }
            component.destroyed = true;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() {}
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float waitUntil;

        /// <summary>
        /// Real time in this stub moves with the fixed step, so a 1 s wait ends after 60 frames,
        /// whereas Unity waits a second of wall-clock time.
        /// </summary>
        public WaitForSecondsRealtime(float time) => waitUntil = Time.realtimeSinceStartup + time;

        public override bool keepWaiting => Time.realtimeSinceStartup < waitUntil;
    }

    public class AsyncOperation
    {
        Action<AsyncOperation> completedHandlers;

        public bool isDone { get; private set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                    value(this);
                else
                    completedHandlers += value;
            }
            remove => completedHandlers -= value;
        }

        internal void Complete()
        {
            isDone = true;
            completedHandlers?.Invoke(this);
        }
    }

    // Time advances one fixed step a frame; unscaled and real time advance with it.
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }

        internal static void Advance(float step)
        {
            deltaTime = step;
            time += step;
            unscaledTime += step;
            realtimeSinceStartup += step;
        }

        internal static void Reset() => deltaTime = time = unscaledTime = realtimeSinceStartup = 0f;
    }

    /// <summary>
    /// This stub has only five key codes, though their values match Unity's, whose KeyCode has many
    /// more.
    /// </summary>
    public enum KeyCode
    {
        Space = 32,
        H = 104,
        V = 118,
        UpArrow = 273,
        DownArrow = 274
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => StandInEngine.keysDown.Contains(key);
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; } = true;
        /// <summary>
        /// This stub always gives false, whereas Unity gives true on mobile platforms.
        /// </summary>
        public static bool isMobilePlatform => false;
        /// <summary>
        /// This stub gives fixed text, not a real Unity version string.
        /// </summary>
        public static string unityVersion => "stand-in engine";
    }

    public static class Screen
    {
        /// <summary>
        /// This stub is fixed at 1920×1080, whereas Unity reports the actual screen or window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class QualitySettings
    {
        /// <summary>
        /// This stub only stores the value, whereas Unity uses it to sync frames to the display.
        /// </summary>
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Debug
    {
        public static void Log(object message) => StandInEngine.Log.Add($"Log: {message}");
        public static void LogWarning(object message) => StandInEngine.Log.Add($"Warning: {message}");
        public static void LogError(object message) => StandInEngine.Log.Add($"Error: {message}");
    }

    public static class Resources
    {
        static readonly string root = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        // Loads from the files under the Resources folder beside the build: a texture from its PNG, or a ScriptableObject
        // from its .asset, each texture reference in it (one, or a list of them) set to the PNG whose .meta has its guid.
        public static T Load<T>(string path) where T : Object
        {
            var file = System.IO.Path.Combine(root, path);
            if (typeof(T).IsAssignableFrom(typeof(Texture2D)))
                return LoadTexture(file + ".png") as T;
            // Types other than textures and ScriptableObjects give null in this stub, whereas
            // Unity's Resources.Load loads any asset type, prefabs included.
            if (!typeof(ScriptableObject).IsAssignableFrom(typeof(T)) || !System.IO.File.Exists(file + ".asset"))
                return null;
            var asset = ScriptableObject.CreateInstance(typeof(T));
            var pngByGuid = System.IO.Directory.EnumerateFiles(root, "*.png.meta", System.IO.SearchOption.AllDirectories).ToDictionary(
                meta => System.IO.File.ReadLines(meta).First(line => line.StartsWith("guid: ")).Substring("guid: ".Length),
                meta => meta.Substring(0, meta.Length - ".meta".Length));
            var references = new Dictionary<string, List<Texture2D>>();
            string name = null;
            foreach (var line in System.IO.File.ReadLines(file + ".asset"))
            {
                var match = Regex.Match(line, @"^  (?:(?<name>\w+):(?: \{fileID: \d+, guid: (?<guid>\w+).*)?|- \{fileID: \d+, guid: (?<guid>\w+).*)$");
                if (!match.Success)
                    continue;
                if (match.Groups["name"].Success)
                    references[name = match.Groups["name"].Value] = new List<Texture2D>();
                if (match.Groups["guid"].Success)
                    references[name].Add(LoadTexture(pngByGuid.GetValueOrDefault(match.Groups["guid"].Value)));
            }
            foreach (var reference in references)
            {
                var field = typeof(T).GetField(reference.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                    field.SetValue(asset, field.FieldType.IsArray ? reference.Value.ToArray() : reference.Value.Single());
            }
            return asset as T;
        }

        // Its size is read from the PNG header.
        static Texture2D LoadTexture(string file)
        {
            if (file == null || !System.IO.File.Exists(file))
                return null;
            var header = new byte[24];
            using (var stream = System.IO.File.OpenRead(file))
                stream.ReadExactly(header, 0, header.Length);
            int width = header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19];
            int height = header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23];
            return new Texture2D(width, height) { name = System.IO.Path.GetFileNameWithoutExtension(file) };
        }

        /// <summary>
        /// This stub searches only the components of live scene objects, whereas Unity also returns
        /// assets, GameObjects and other loaded objects; so Texture2D or GameObject gives an empty
        /// array here.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => StandInEngine.AllComponents().OfType<T>().ToArray();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int handle;

        internal Scene(string name, int handle)
        {
            this.name = name;
            this.handle = handle;
        }

        public string name { get; }
        internal bool IsValid() => handle != 0;

        public GameObject[] GetRootGameObjects()
        {
            int self = handle;
            return StandInEngine.gameObjects.Where(g => g.scene.handle == self && g.transform.parent == null).ToArray();
        }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        /// <summary>
        /// This stub ignores the mode and every load adds the scene, whereas Unity's Single mode
        /// unloads the other loaded scenes.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => StandInEngine.QueueSceneOperation(sceneName, true);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => StandInEngine.QueueSceneOperation(sceneName, false);

        public static Scene GetSceneByName(string name) => StandInEngine.loadedScenes.FirstOrDefault(s => s.name == name);
    }
}
