// Stand-in for Unity's player loop (not part of Unity's API): the scene, one frame a step, messages, coroutines,
// Invoke, Destroy and scene loading. The start (host/) drives it; written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;
        static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static List<Action> later = new List<Action>();
        static readonly List<KeyValuePair<string, AsyncOperation>> additiveLoads = new List<KeyValuePair<string, AsyncOperation>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static string pendingLoad;
        static int suspended;
        static float fixedAccumulator;
        internal static int assetMode;
        internal static event Action FrameStarted;

        public static int frameCount { get; private set; }
        public static bool quitRequested { get; internal set; }

        class InvokeEntry { public MonoBehaviour owner; public string method; public float time, repeat; }

        internal static IEnumerable<GameObject> SceneObjects() { return scene.Where(g => !g.destroyed).ToList(); }
        internal static void Register(GameObject go) { scene.Add(go); }

        // ---- scenes ----
        public static void RegisterScene(string name, Action builder) { sceneBuilders[name] = builder; }
        internal static void LoadLevel(string name) { pendingLoad = name; }
        internal static AsyncOperation LoadLevelAdditive(string name)
        {
            var op = new AsyncOperation();
            additiveLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
            return op;
        }
        /// <summary>Loads a scene at once: the first scene of the start.</summary>
        public static void LoadFirstScene(string name) { BuildScene(name); }
        static void BuildScene(string name)
        {
            Action builder;
            if (!sceneBuilders.TryGetValue(name, out builder)) { Debug.LogError("Level '" + name + "' couldn't be loaded"); return; }
            Time.levelLoadTime = Time.time;
            RunBuilding(builder);
        }
        /// <summary>Runs code that creates objects as a scene does: every Awake/OnEnable waits until it is all built.</summary>
        public static void RunBuilding(Action build)
        {
            int first = scene.Count;
            suspended++;
            try { build(); }
            catch (Exception e) { Report(e); }
            finally { suspended--; }
            if (suspended > 0) return;
            foreach (GameObject go in scene.Skip(first).ToList())
                if (!go.destroyed && go.activeInHierarchy) Activate(go);
        }

        // ---- activation ----
        internal static List<KeyValuePair<GameObject, bool>> ActiveStates(GameObject go)
        {
            return go.transform.SelfAndDescendants().Select(t => new KeyValuePair<GameObject, bool>(t.gameObject, t.gameObject.activeInHierarchy)).ToList();
        }
        internal static void ActivationChanged(List<KeyValuePair<GameObject, bool>> before)
        {
            foreach (var pair in before)
            {
                GameObject go = pair.Key;
                if (go.isAsset || go.destroyed) continue;
                bool now = go.activeInHierarchy;
                if (now && !pair.Value && suspended == 0) Activate(go);
                else if (!now && pair.Value) Deactivate(go);
            }
        }
        static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed || !go.activeInHierarchy) continue;
                if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake", null); }
                if (mb.enabledFlag && !mb.onEnableCalled && go.activeInHierarchy) { mb.onEnableCalled = true; Call(mb, "OnEnable", null); }
            }
        }
        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                var mb = c as MonoBehaviour;
                if (mb == null) continue;
                coroutines.RemoveAll(co => co.owner == mb);
                if (mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable", null); }
            }
        }
        internal static void ComponentAdded(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            behaviours.Add(mb);
            if (suspended == 0 && c.gameObject.activeInHierarchy) Activate(c.gameObject);
        }
        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.gameObject.activeInHierarchy || !mb.awoken) return;
            if (mb.enabledFlag && !mb.onEnableCalled) { mb.onEnableCalled = true; Call(mb, "OnEnable", null); }
            else if (!mb.enabledFlag && mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable", null); }
        }
        /// <summary>Moves objects made while assetMode was on into the scene (Instantiate).</summary>
        internal static void Publish(GameObject root)
        {
            foreach (Transform t in root.transform.SelfAndDescendants())
            {
                GameObject go = t.gameObject;
                go.isAsset = false;
                scene.Add(go);
                behaviours.AddRange(go.components.OfType<MonoBehaviour>());
            }
            if (suspended > 0) return;
            foreach (Transform t in root.transform.SelfAndDescendants())
                if (t.gameObject.activeInHierarchy) Activate(t.gameObject);
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name)
        {
            MethodInfo m;
            if (methods.TryGetValue((type, name), out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = m;
        }
        /// <summary>Calls a message method if the behaviour has one; an IEnumerator result runs as a coroutine.</summary>
        internal static bool Call(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            Invoke(mb, m, arg);
            return true;
        }
        static void Invoke(MonoBehaviour mb, MethodInfo m, object arg)
        {
            try
            {
                var ps = m.GetParameters();
                object r = m.Invoke(mb, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
                if (r is IEnumerator e) StartCoroutine(mb, e, m.Name);
            }
            catch (Exception e) { Report(e); }
        }
        internal static bool Send(GameObject go, string name, object arg)
        {
            bool received = false;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                if (!mb.destroyed) received |= Call(mb, name, arg);
            return received;
        }
        /// <summary>Sends a message to every live behaviour of the scene (OnApplicationPause, OnApplicationQuit...).</summary>
        public static void Broadcast(string name, object arg)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (!mb.destroyed && mb.awoken && mb.gameObject.activeInHierarchy) Call(mb, name, arg);
        }
        public static void Report(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Console.WriteLine("EXCEPTION: " + e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace);
        }

        // ---- the frame ----
        public static void Step()
        {
            frameCount++;
            Time.Advance();
            FrameStarted?.Invoke();
            List<Action> due = later;
            later = new List<Action>();
            foreach (Action a in due)
            {
                try { a(); }
                catch (Exception e) { Report(e); }
            }
            foreach (var load in additiveLoads.ToList())
            {
                additiveLoads.Remove(load);
                BuildScene(load.Key);
                load.Value.isDone = true;
            }
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (mb.started || mb.destroyed || !mb.awoken || !mb.enabledFlag || !mb.gameObject.activeInHierarchy) continue;
                mb.started = true;
                Call(mb, "Start", null);
            }
            if (Time.timeScale > 0)
            {
                fixedAccumulator += Time.deltaTime;
                while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time.inFixedStep = true;
                    Phase("FixedUpdate");
                    Physics.Step(Time.fixedDeltaTime);
                    Time.inFixedStep = false;
                }
            }
            Phase("Update");
            RunInvokes();
            RunCoroutines(false);
            Phase("LateUpdate");
            RunCoroutines(true);
            foreach (var d in destroys.ToList())
            {
                if (d.Value > Time.time) continue;
                destroys.Remove(d);
                DestroyNow(d.Key);
            }
            if (pendingLoad != null)
            {
                string name = pendingLoad;
                pendingLoad = null;
                foreach (GameObject go in scene.ToList())
                    if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
                BuildScene(name);
            }
        }
        static void Phase(string name)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.started && !mb.destroyed && mb.enabledFlag && mb.gameObject.activeInHierarchy) Call(mb, name, null);
        }

        /// <summary>Runs an action at the start of the next frame (the stand-ins' answers that come later, like a plugin's).</summary>
        internal static void Later(Action action) { later.Add(action); }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            var c = new Coroutine { owner = owner, routine = routine, method = method };
            if (routine == null) { c.done = true; return c; }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            coroutines.Add(c);
            Advance(c);
            return c;
        }
        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Report(e); more = false; }
            if (!more) { Finish(c); return; }
            object y = c.routine.Current;
            c.wait = y;
            c.waitFrame = frameCount;
            if (y is IEnumerator nested) y = c.wait = StartCoroutine(c.owner, nested, null);
            if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
            if (y is Coroutine child) { if (child.done) c.wait = null; else child.waiter = c; }
        }
        static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
            Coroutine waiter = c.waiter;
            if (waiter != null && !waiter.done && waiter.wait == c && coroutines.Contains(waiter)) Advance(waiter);
        }
        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is WaitForSeconds) return Time.time >= c.resumeAt - 1e-5f;
            if (w is Coroutine child) return child.done;
            if (w is AsyncOperation op) return op.isDone;
            if (w is WWW www) return www.isDone;
            return frameCount > c.waitFrame;
        }
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done || !coroutines.Contains(c)) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { coroutines.Remove(c); c.done = true; continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
        }
        internal static void StopCoroutines(MonoBehaviour owner, object which)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == owner && (which == null || Equals(c.method, which) || c.routine == which)).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + delay, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        }
        static void RunInvokes()
        {
            foreach (InvokeEntry i in invokes.OrderBy(i => i.time).ToList())
            {
                if (i.time > Time.time + 1e-5f || !invokes.Contains(i)) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (i.repeat > 0) i.time += i.repeat; else invokes.Remove(i);
                if (i.owner.gameObject.activeInHierarchy && !Call(i.owner, i.method, null))
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }

        // ---- Destroy ----
        internal static void ScheduleDestroy(Object o, float delay)
        {
            destroys.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
        }
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                List<Transform> all = go.transform.SelfAndDescendants().ToList();
                foreach (Transform t in all)
                    foreach (Component c in t.gameObject.components.ToList()) DestroyComponent(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                foreach (Transform t in all) { t.gameObject.destroyed = true; t.destroyed = true; scene.Remove(t.gameObject); }
            }
            else if (o is Transform) return;
            else if (o is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c is Transform) return;
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                coroutines.RemoveAll(co => co.owner == mb);
                invokes.RemoveAll(i => i.owner == mb);
                if (mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable", null); }
                if (mb.awoken) Call(mb, "OnDestroy", null);
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        internal bool done;
        internal object wait;
        internal int waitFrame;
        internal float resumeAt;
        internal Coroutine waiter;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
