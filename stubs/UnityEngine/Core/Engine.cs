// Stand-in for the Unity engine: the player loop that the real engine runs. The start and the
// tests drive it: they register scene builders, open a scene and step frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static TextWriter LogWriter = System.Console.Out;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> doomed = new List<Object>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        private static List<MonoBehaviour> building;
        private static string pendingScene;
        private static bool pendingAdditive;
        private static AsyncOperation pendingLoad;
        private static bool quitSent;

        public static string ActiveScene { get; private set; } = "";
        internal static int FrameCount { get; private set; }
        public static bool QuitRequested { get; internal set; }

        internal static bool Building { get { return building != null; } }

        internal static IEnumerable<GameObject> Objects { get { return objects.Where(o => o.InScene).ToList(); } }

        // A fresh engine: every object gone, time at zero, PlayerPrefs and data under dataPath.
        public static void Reset(string dataPath)
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            doomed.Clear();
            scenes.Clear();
            building = null;
            pendingScene = null;
            pendingLoad = null;
            ActiveScene = "";
            FrameCount = 0;
            QuitRequested = quitSent = false;
            Time.Reset();
            Input.Reset();
            Networking.NetworkServer.Reset();
            Application.Reset(dataPath);
            PlayerPrefs.Reset();
        }

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        // A prefab: an object outside every scene, which Instantiate clones into the scene.
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.isAsset = true;
            return go;
        }

        // Objects made in build get their serialized values set before Awake, as a scene file gives them.
        private static void Build(Action build)
        {
            List<MonoBehaviour> outer = building;
            building = new List<MonoBehaviour>();
            List<MonoBehaviour> made = building;
            try
            {
                build();
            }
            finally
            {
                building = outer;
            }
            foreach (MonoBehaviour mb in made)
            {
                if (!mb.destroyed)
                {
                    mb.owner.FillPrefabFields(mb);
                    Wake(mb);
                }
            }
        }

        public static void Step(float deltaTime)
        {
            FrameCount++;
            Time.Advance(deltaTime);
            foreach (MonoBehaviour mb in Live())
            {
                if (!mb.started && Live(mb))
                {
                    mb.started = true;
                    Send(mb, "Start");
                    // As in Unity, each behaviour hears OnApplicationPause(false) once as it starts.
                    if (Live(mb))
                    {
                        Send(mb, "OnApplicationPause", false);
                    }
                }
            }
            // As in Unity, FixedUpdate comes before Update, once for each whole fixed step of
            // Time.fixedDeltaTime that the frame's time reached.
            while (Time.FixedStep())
            {
                SendAll("FixedUpdate");
            }
            SendAll("Update");
            RunCoroutines(false);
            SendAll("LateUpdate");
            // OnGUI is sent once a frame after LateUpdate here; Unity calls it several times a
            // frame, once for each GUI event such as layout and repaint.
            SendAll("OnGUI");
            RunCoroutines(true);
            FlushDestroyed();
            Input.EndFrame();
            if (pendingScene != null)
            {
                OpenScene();
            }
            if (QuitRequested && !quitSent)
            {
                quitSent = true;
                // Only OnApplicationQuit is sent and nothing is torn down; when a Unity player
                // quits, its objects then get OnDisable and OnDestroy.
                SendAll("OnApplicationQuit");
            }
        }

        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in Live())
            {
                if (Live(mb))
                {
                    Send(mb, "OnApplicationPause", paused);
                }
            }
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void Added(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null)
            {
                return;
            }
            behaviours.Add(mb);
            if (building != null)
            {
                building.Add(mb);
            }
            else
            {
                Wake(mb);
            }
        }

        // A clone wakes as a whole once all its fields are copied.
        internal static void Activate(GameObject root)
        {
            foreach (MonoBehaviour mb in root.transform.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Added(mb);
            }
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.owner.activeInHierarchy)
            {
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabledValue && !mb.destroyed && mb.owner.activeInHierarchy)
            {
                Send(mb, "OnEnable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (MonoBehaviour mb in go.transform.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (active)
                {
                    if (mb.owner.activeInHierarchy && (building == null || !building.Contains(mb)))
                    {
                        Wake(mb);
                    }
                }
                else if (mb.awoken && mb.enabledValue && !mb.destroyed && ActiveBelow(mb.owner, go))
                {
                    StopCoroutines(mb);
                    Send(mb, "OnDisable");
                }
            }
        }

        private static bool ActiveBelow(GameObject go, GameObject top)
        {
            for (GameObject o = go; o != top; o = o.transform.parentT.gameObject)
            {
                if (!o.activeSelfValue)
                {
                    return false;
                }
            }
            return true;
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || !mb.owner.activeInHierarchy)
            {
                return;
            }
            if (!mb.awoken)
            {
                Wake(mb);
            }
            else
            {
                Send(mb, mb.enabledValue ? "OnEnable" : "OnDisable");
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj != null && !doomed.Contains(obj))
            {
                doomed.Add(obj);
            }
        }

        private static void FlushDestroyed()
        {
            while (doomed.Count > 0)
            {
                Object obj = doomed[0];
                doomed.RemoveAt(0);
                if (obj is GameObject)
                {
                    DestroyNow((GameObject)obj);
                }
                else if (obj is Component && !(obj is Transform))
                {
                    Component c = (Component)obj;
                    DestroyComponent(c);
                    c.owner.components.Remove(c);
                }
                else if (!(obj is Component))
                {
                    // Any other Object, such as a ScriptableObject, is only marked destroyed here
                    // with no OnDisable or OnDestroy, which Unity does send to a ScriptableObject.
                    obj.destroyed = true;
                }
            }
        }

        private static void DestroyNow(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            Transform[] tree = go.transform.GetComponentsInChildren<Transform>(true);
            foreach (Component c in tree.SelectMany(t => t.gameObject.components).ToList())
            {
                DestroyComponent(c);
            }
            foreach (Transform t in tree)
            {
                t.gameObject.destroyed = true;
                objects.Remove(t.gameObject);
            }
            if (go.transform.parentT != null)
            {
                go.transform.parentT.children.Remove(go.transform);
            }
        }

        private static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !mb.destroyed && mb.awoken)
            {
                if (mb.enabledValue && mb.owner.activeInHierarchy)
                {
                    Send(mb, "OnDisable");
                }
                Send(mb, "OnDestroy");
            }
            c.destroyed = true;
            if (mb != null)
            {
                behaviours.Remove(mb);
                StopCoroutines(mb);
            }
        }

        internal static AsyncOperation RequestScene(string name, bool additive)
        {
            pendingScene = name;
            pendingAdditive = additive;
            pendingLoad = new AsyncOperation();
            return pendingLoad;
        }

        private static void OpenScene()
        {
            string name = pendingScene;
            AsyncOperation load = pendingLoad;
            bool additive = pendingAdditive;
            pendingScene = null;
            if (!additive)
            {
                foreach (GameObject go in objects.Where(o => o.transform.parentT == null && o.InScene && !o.keepOnLoad).ToList())
                {
                    DestroyNow(go);
                }
                ActiveScene = name;
            }
            Action build;
            if (scenes.TryGetValue(name, out build))
            {
                Build(build);
            }
            else
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            }
            // The load finishes at the end of the frame that asked for it, progress jumping
            // straight to 1; Unity loads over later frames with progress rising, and holds at 0.9
            // while allowSceneActivation is false.
            load.progress = 1f;
            load.isDone = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner))
            {
                co.done = true;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (!co.done && (co.owner.destroyed || !co.owner.owner.activeInHierarchy))
                {
                    co.done = true;
                }
                if (!co.done && Ready(co, endOfFrame))
                {
                    Resume(co);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.waitingFor;
            if (w is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame || co.yieldedFrame == FrameCount)
            {
                return false;
            }
            if (w is WaitForSeconds)
            {
                return Time.time >= co.resumeAt;
            }
            if (w is CustomYieldInstruction)
            {
                return !((CustomYieldInstruction)w).keepWaiting;
            }
            if (w is AsyncOperation)
            {
                return ((AsyncOperation)w).isDone;
            }
            if (w is Coroutine)
            {
                return ((Coroutine)w).done;
            }
            return true;
        }

        private static void Resume(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    co.done = true;
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator)
                {
                    co.stack.Push((IEnumerator)top.Current);
                    continue;
                }
                co.waitingFor = top.Current;
                co.yieldedFrame = FrameCount;
                if (top.Current is WaitForSeconds)
                {
                    co.resumeAt = Time.time + ((WaitForSeconds)top.Current).seconds;
                }
                return;
            }
            co.done = true;
        }

        private static List<MonoBehaviour> Live()
        {
            return behaviours.ToList();
        }

        private static bool Live(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.awoken && mb.enabledValue && mb.owner.activeInHierarchy;
        }

        private static void SendAll(string message)
        {
            foreach (MonoBehaviour mb in Live())
            {
                if (Live(mb) && (mb.started || message == "OnApplicationQuit"))
                {
                    Send(mb, message);
                }
            }
        }

        // Unity calls these messages by name, private ones too; an IEnumerator one runs as a coroutine.
        private static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo method = Find(mb.GetType(), message, args.Length);
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(mb, args);
                // Any message that returns an IEnumerator runs as a coroutine here; Unity allows
                // that for Start and some event messages but reports an error for ones such as
                // Awake or Update.
                if (result is IEnumerator)
                {
                    StartCoroutine(mb, (IEnumerator)result);
                }
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
        }

        private static MethodInfo Find(Type type, string message, int arity)
        {
            string key = type.FullName + "." + message;
            MethodInfo found;
            if (!messages.TryGetValue(key, out found))
            {
                for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == arity);
                }
                messages[key] = found;
            }
            return found;
        }

        internal static void LogException(Exception e)
        {
            // The engine's own reflection frames tell nothing about the script.
            IEnumerable<string> frames = (e.StackTrace ?? "").Split('\n').Where(f => !f.TrimStart().StartsWith("at System."));
            Debug.Write(LogType.Exception, e.GetType().Name + ": " + e.Message + "\n" + string.Join("\n", frames));
        }
    }
}
