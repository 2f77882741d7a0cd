// Stand-in for Unity's player loop (plain, headless, internal): objects, lifecycle messages, coroutines, Invoke, Destroy, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();      // creation order
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();     // add order
        internal static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly HashSet<Object> pendingDestroy = new HashSet<Object>();
        internal static int assetDepth;      // > 0 while a prefab builder runs: objects are assets
        internal static bool loading;        // while a scene builder runs: no Awake/OnEnable
        internal static bool inFrame, inEndOfFrame;
        internal static int fixedSteps;

        internal class Invocation { public MonoBehaviour owner; public string method; public double due; }

        // ---- reflection ----

        private static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();

        /// <summary>The most-derived method of that name (any access, inherited), with no parameter or (if allowed) one.</summary>
        internal static MethodInfo FindMethod(Type type, string name, bool allowParameter)
        {
            var key = (type, name, allowParameter);
            if (methods.TryGetValue(key, out var found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                found = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition
                    && (m.GetParameters().Length == 0 || (allowParameter && m.GetParameters().Length == 1)));
                if (found != null) break;
            }
            return methods[key] = found;
        }

        /// <summary>Invokes a method, rethrowing the method's own exception.</summary>
        internal static object Call(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Debug.LogException(e);
        }

        /// <summary>Sends a lifecycle message; exceptions are printed, never thrown.</summary>
        internal static object Send(Behaviour b, string message, object arg = null)
        {
            var m = FindMethod(b.GetType(), message, arg != null);
            if (m == null) return null;
            try { return m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (Exception e) { Report(e); return null; }
        }

        // ---- lifecycle ----

        internal static void Wake(Behaviour b)
        {
            if (b.destroyed || b.go.isAsset) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabledValue && !b.live && !b.destroyed && b.go.activeInHierarchy)
            {
                b.live = true;
                Send(b, "OnEnable");
                if (!b.started && !b.startQueued) { b.startQueued = true; pendingStart.Add(b); }
            }
        }

        internal static void Sleep(Behaviour b, bool stopCoroutines)
        {
            if (stopCoroutines && b is MonoBehaviour mb) StopCoroutines(mb);
            if (!b.live) return;
            b.live = false;
            Send(b, "OnDisable");
        }

        /// <summary>The object's activeInHierarchy changed: wake or put to sleep it and its active descendants.</summary>
        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            if (go.isAsset || (nowActive && loading)) return;
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b && b.go == go)
                {
                    if (nowActive) { if (go.activeInHierarchy) Wake(b); }
                    else Sleep(b, true);
                }
            foreach (var child in go.transform.children.ToArray())
                if (child.go.activeSelfValue) HierarchyActiveChanged(child.go, nowActive);
        }

        /// <summary>Awake then OnEnable for every component on active scene objects (after a scene builder).</summary>
        internal static void WakeScene()
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && !go.isAsset && go.activeInHierarchy)
                    foreach (var c in go.components.ToArray())
                        if (c is Behaviour b && go.activeInHierarchy) Wake(b);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(o => !o.destroyed && !o.isAsset).ToArray();
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var go in SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.ToArray())
                    if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
        }

        // ---- destroy ----

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                Flatten(go, all);
                foreach (var g in all)
                    foreach (var c in g.components.OfType<Behaviour>().ToArray()) Sleep(c, true);
                foreach (var g in all)
                    foreach (var c in g.components.OfType<Behaviour>().ToArray())
                        if (c.awoken) Send(c, "OnDestroy");
                go.transform.parentValue?.children.Remove(go.transform);
                foreach (var g in all)
                {
                    foreach (var c in g.components) Forget(c);
                    g.destroyed = true;
                    objects.Remove(g);
                }
            }
            else if (obj is Transform t)
            {
                Debug.LogError("Destroying the transform component is not allowed: " + t.name);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    Sleep(b, true);
                    if (b.awoken) Send(b, "OnDestroy");
                }
                c.go.components.Remove(c);
                Forget(c);
            }
            else obj.destroyed = true;
        }

        private static void Flatten(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.transform.children) Flatten(child.go, all);
        }

        private static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is Behaviour b) { behaviours.Remove(b); pendingStart.Remove(b); }
            if (c is MonoBehaviour mb) { StopCoroutines(mb); invokes.RemoveAll(i => i.owner == mb); }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner.destroyed || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines) if (c.owner == owner) c.done = true;
        }

        /// <summary>Runs the coroutine to its next yield and records what it waits for.</summary>
        private static void Advance(Coroutine c)
        {
            c.wait = Coroutine.Wait.Frame;
            c.lastFrame = Time.frameCount;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Report(e); c.done = true; break; }
                if (c.done) break;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is CustomYieldInstruction custom)
                {
                    if (!custom.keepWaiting) continue;
                    c.wait = Coroutine.Wait.Custom; c.waitOn = custom;
                }
                else if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                else if (y is WaitForSeconds ws) { c.wait = Coroutine.Wait.Time; c.until = Time.timeDouble + ws.seconds; }
                else if (y is WaitForEndOfFrame)
                {
                    c.wait = Coroutine.Wait.EndOfFrame;
                    c.eofFrame = inFrame && !inEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                }
                else if (y is WaitForFixedUpdate) { c.wait = Coroutine.Wait.Fixed; c.fixedAfter = fixedSteps; }
                else if (y is Coroutine other) { c.wait = Coroutine.Wait.Other; c.waitOn = other; }
                else if (y is AsyncOperation op) { c.wait = Coroutine.Wait.Async; c.waitOn = op; }
                return;
            }
            if (c.done) c.stack.Clear();
        }

        private static bool Ready(Coroutine c)
        {
            if (c.lastFrame >= Time.frameCount) return false;
            switch (c.wait)
            {
                case Coroutine.Wait.Frame: return true;
                case Coroutine.Wait.Time: return Time.timeDouble >= c.until;
                case Coroutine.Wait.Custom: return !((CustomYieldInstruction)c.waitOn).keepWaiting;
                case Coroutine.Wait.Other: return ((Coroutine)c.waitOn).done;
                case Coroutine.Wait.Async: return ((AsyncOperation)c.waitOn).isDone;
                default: return false;
            }
        }

        private static void RunCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                bool go;
                try { go = ready(c); }
                catch (Exception e) { Report(e); c.done = true; continue; }
                if (go) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- the frame ----

        private static void ForEachLive(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (b.live && b.started && !b.destroyed && FindMethod(b.GetType(), message, false) != null) Send(b, message);
        }

        internal static void Frame(float dt)
        {
            inFrame = true;
            try
            {
                Time.BeginFrame(dt);
                Input.BeginFrame();
                Host.RunPosted();

                for (int guard = 0; pendingStart.Count > 0 && guard < 100; guard++)
                {
                    var list = pendingStart.ToArray();
                    pendingStart.Clear();
                    foreach (var b in list)
                    {
                        b.startQueued = false;
                        if (b.destroyed || !b.live || b.started) continue;
                        b.started = true;
                        var r = Send(b, "Start");
                        if (r is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e);
                    }
                }

                if (Time.timeScale > 0f)
                {
                    Time.fixedAccumulator += dt * Time.timeScale;
                    // Catch-up steps have no per-frame cap here, unlike Unity, where
                    // Time.maximumDeltaTime limits how much time fixed steps may cover in one
                    // frame; for example, dt 1 with a 0.02 step runs 50 steps in this frame.
                    while (Time.fixedAccumulator >= Time.fixedDeltaTime)
                    {
                        Time.fixedAccumulator -= Time.fixedDeltaTime;
                        Time.fixedTimeDouble += Time.fixedDeltaTime;
                        Time.inFixed = true;
                        try { ForEachLive("FixedUpdate"); Physics2D.Step(Time.fixedDeltaTime); }
                        finally { Time.inFixed = false; }
                        fixedSteps++;
                        RunCoroutines(c => c.wait == Coroutine.Wait.Fixed && c.fixedAfter < fixedSteps);
                    }
                }

                ForEachLive("Update");
                RunCoroutines(c => c.wait != Coroutine.Wait.EndOfFrame && c.wait != Coroutine.Wait.Fixed && Ready(c));

                foreach (var inv in invokes.Where(i => i.due <= Time.timeDouble).OrderBy(i => i.due).ToArray())
                {
                    invokes.Remove(inv);
                    if (inv.owner.destroyed) continue;
                    var m = FindMethod(inv.owner.GetType(), inv.method, false);
                    if (m == null) Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
                    else Send(inv.owner, inv.method);
                }

                // Visibility messages come before LateUpdate here, whereas Unity sends
                // OnBecameVisible and OnBecameInvisible during scene rendering, which follows
                // LateUpdate.
                Rendering.Frame();      // trails, OnBecameVisible/OnBecameInvisible
                ForEachLive("LateUpdate");

                inEndOfFrame = true;
                RunCoroutines(c => c.wait == Coroutine.Wait.EndOfFrame && c.eofFrame <= Time.frameCount);
                inEndOfFrame = false;

                // Deferred destroys are carried out only here, after rendering, LateUpdate and
                // end-of-frame coroutines, whereas Unity carries them out before rendering, so
                // objects are torn down later in the frame than in Unity.
                while (pendingDestroy.Count > 0)
                {
                    var list = pendingDestroy.ToArray();
                    pendingDestroy.Clear();
                    foreach (var o in list) DestroyNow(o);
                }

                SceneManagement.SceneManager.LoadPending();
            }
            finally { inFrame = false; inEndOfFrame = false; }
        }

        /// <summary>Sends OnApplicationPause/OnApplicationFocus to every live component.</summary>
        internal static void Broadcast(string message, bool value)
        {
            foreach (var b in behaviours.ToArray())
                if (b.live && !b.destroyed && FindMethod(b.GetType(), message, true) != null) Send(b, message, value);
        }

        internal static void Clear()
        {
            for (int guard = 0; objects.Count > 0 && guard < 10; guard++)   // OnDestroy may create objects
                foreach (var go in objects.Where(o => o.transform.parentValue == null).ToArray()) DestroyNow(go);
            foreach (var go in objects) go.destroyed = true;
            objects.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            loading = false;
            assetDepth = 0;
            fixedSteps = 0;
            Physics2D.Clear();
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is Component) && !(original is GameObject))
            {
                // An object that is neither a GameObject nor a component is copied member by
                // member, so its arrays, lists and referenced objects stay shared with the
                // original, whereas Unity's Instantiate gives the copy its own serialized data.
                var copy = (Object)CloneMember.Invoke(original, null);
                copy.id = Object.NewId();
                copy.m_name = original.m_name + "(Clone)";
                return copy;
            }
            var srcRoot = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component src, Component dst)>();
            var root = CopyObject(srcRoot, map, pairs);
            root.m_name = srcRoot.m_name + "(Clone)";
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
            if (parent != null) root.transform.SetParent(parent, false);
            if (placed) { root.transform.position = position; root.transform.rotation = rotation; }
            if (!loading && !root.isAsset && root.activeInHierarchy) HierarchyActiveChanged(root, true);
            return map[original];
        }

        private static readonly MethodInfo CloneMember = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static GameObject CopyObject(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.m_name) { layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
            dst.activeSelfValue = src.activeSelfValue;
            if (src.transform is RectTransform) dst.transform.SwapFor(new RectTransform());
            dst.transform.CopyFrom(src.transform);
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.Attach(copy);
                if (copy is Behaviour b) { b.enabledValue = ((Behaviour)c).enabledValue; behaviours.Add(b); }
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.children)
            {
                var cc = CopyObject(child.gameObject, map, pairs);
                cc.transform.parentValue = dst.transform;
                dst.transform.children.Add(cc.transform);
            }
            return dst;
        }

        /// <summary>Copies fields: every field of stand-in components; Unity's serialized fields of project components.</summary>
        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (t.Assembly != typeof(Engine).Assembly && !Serialized(f)) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        private static bool Serialized(FieldInfo f)
        {
            // Unlike Unity serialization, fields of types Unity skips, such as interfaces, HashSet
            // or classes without Serializable, still pass this check, so the clone gets the
            // original's value where Unity would leave the initial one. Remap also keeps plain
            // class instances shared by reference, whereas Unity gives the clone its own copy of
            // each serializable class instance.
            if (f.IsInitOnly || f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            var t = f.FieldType;
            return !typeof(Delegate).IsAssignableFrom(t) && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>));
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case UnityEventBase e: return e.CloneRemapped(x => x is Object xo && map.TryGetValue(xo, out var xm) ? xm : x);
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(Remap(item, map));
                    return copy;
                default: return value;
            }
        }
    }
}
