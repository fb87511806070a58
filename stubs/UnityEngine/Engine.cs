// Stand-in-only internals of the engine (not Unity API): object registry, message dispatch, activation, destroys and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<Object> all = new List<Object>();
        internal static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static void Register(Object o) { o.Init(); all.Add(o); }

        // The most-derived method of that name, public or not, taking no argument (or one, for messages with an argument).
        internal static MethodInfo Find(Type type, string name, bool withArg)
        {
            if (methods.TryGetValue((type, name, withArg), out var m)) return m;
            for (var t = type; t != null && t != typeof(Object) && m == null; t = t.BaseType)
                m = t.GetMethods(Flags).FirstOrDefault(x => x.Name == name && !x.IsAbstract && !x.IsGenericMethod
                    && (x.GetParameters().Length == 0 || withArg && x.GetParameters().Length == 1));
            return methods[(type, name, withArg)] = m;
        }

        internal static object Invoke(MethodInfo m, object target, object arg)
        {
            try { return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static object Call(Object o, string name)
        {
            var m = Find(o.GetType(), name, false);
            return m == null ? null : Invoke(m, o, null);
        }

        // Brings a component's Awake/OnEnable/OnDisable in line with its object's active state and its enabled flag.
        internal static void Sync(Component c)
        {
            if (c.destroyed || c.dying || (object)c.go == null) return;
            if (!c.go.activeInHierarchy)
            {
                if (c is MonoBehaviour mb) Stop(r => r.owner == mb);
                if (c.live) { c.live = false; Call(c, "OnDisable"); }
                return;
            }
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
                if (c.destroyed || !c.go.activeInHierarchy) return;
            }
            bool want = !(c is Behaviour b) || b.enabled;
            if (want != c.live) { c.live = want; Call(c, want ? "OnEnable" : "OnDisable"); }
        }

        internal static void SyncTree(GameObject g)
        {
            foreach (var x in g.Tree().ToList())
                foreach (var c in x.components.ToArray()) Sync(c);
        }

        internal static void Kill(Object o)
        {
            if ((object)o == null || o.destroyed || o.dying) return;
            if (o is Transform t && t == t.go.transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            var gos = o is GameObject g ? g.Tree().ToList() : new List<GameObject>();
            var comps = o is Component one ? new List<Component> { one } : gos.SelectMany(x => x.components).ToList();
            o.dying = true;
            foreach (var x in gos) x.dying = true;
            foreach (var c in comps) c.dying = true;
            foreach (var c in comps) if (c.live) { c.live = false; Call(c, "OnDisable"); }
            foreach (var c in comps) if (c.awoken) Call(c, "OnDestroy");
            if (o is ScriptableObject) { Call(o, "OnDisable"); Call(o, "OnDestroy"); }
            Stop(r => r.owner != null && r.owner.dying);
            if (o is GameObject root) root.transform.Detach();
            // Unity refuses to destroy a component that another component on the same object needs
            // through RequireComponent; here any component other than the object's own Transform
            // is removed.
            if (o is Component k) k.go.components.Remove(k);
            o.destroyed = true;
            foreach (var x in gos) x.destroyed = true;
            foreach (var c in comps) c.destroyed = true;
            all.RemoveAll(x => x.destroyed);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            routines.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Func<Coroutine, bool> which)
        {
            foreach (var c in routines) if (!c.done && which(c)) c.done = true;
        }

        // Runs a coroutine up to its next yield; an IEnumerator yielded (CustomYieldInstruction too) runs inside it.
        static void Step(Coroutine c)
        {
            c.running = true;
            c.steps++;
            c.frame = Time.frameCount;
            while (!c.done)
            {
                var e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.done = true; break; }
                if (c.done) break;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                var y = e.Current;
                if (y is IEnumerator inner) { c.stack.Push(inner); continue; }
                c.wait = y;
                if (y is WaitForSeconds w) c.until = Time.now + w.seconds;
                break;
            }
            c.running = false;
            if (c.done)
                foreach (var p in routines.ToArray())
                    if (p.wait == c && !p.done && !p.running) Step(p);
        }

        // Resumes, once each, the coroutines that were waiting when the phase began and are ready now.
        internal static void Resume(Func<Coroutine, bool> ready)
        {
            var snap = routines.ToArray();
            var steps = snap.Select(c => c.steps).ToArray();
            for (int i = 0; i < snap.Length; i++)
                if (!snap[i].done && !snap[i].running && snap[i].steps == steps[i] && ready(snap[i])) Step(snap[i]);
            routines.RemoveAll(c => c.done);
        }

        internal static bool Ready(Coroutine c)
        {
            if (c.frame >= Time.frameCount) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return Time.now >= c.until;
                case Coroutine k: return k.done;
                case AsyncOperation a: return a.isDone;
                case WaitForEndOfFrame _: case WaitForFixedUpdate _: return false;
                default: return true;
            }
        }
    }
}
