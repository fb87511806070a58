// Stand-in-only entry (not Unity API): the host's part of the engine, which resets it, runs frames until the game quits, registers scenes and presses keys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<string> buildOrder = new List<string>();
        internal static readonly List<(string name, LoadSceneMode mode, AsyncOperation op, int frame)> loads = new List<(string, LoadSceneMode, AsyncOperation, int)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        public static event Action<string> SceneLoading;

        public static void Reset(string dataPath = null)
        {
            foreach (var o in Engine.all) o.destroyed = true;
            Engine.all.Clear();
            Engine.destroys.Clear();
            foreach (var c in Engine.routines) c.done = true;
            Engine.routines.Clear();
            loads.Clear();
            scenes.Clear();
            buildOrder.Clear();
            Time.Reset();
            Input.held.Clear();
            Input.downFrame.Clear();
            Input.upFrame.Clear();
            SceneManager.Clear();
            Application.persistentDataPath = dataPath;
            Application.quit = false;
            Application.targetFrameRate = -1;
            Physics2D.queriesHitTriggers = true;
        }

        public static void Frame(float dt = 1f / 60f)
        {
            Time.frameCount++;
            Time.dt = dt;
            Time.sdt = dt * Time.timeScale;
            Time.unow += dt;
            Time.now += Time.sdt;
            var bs = Engine.all.OfType<Behaviour>().ToArray();
            foreach (var b in bs)
                if (b.live && !b.started && !b.dying && !Doomed(b))
                {
                    b.started = true;
                    if (Engine.Call(b, "Start") is IEnumerator e && b is MonoBehaviour m && m.live) Engine.Start(m, e);
                }
            // Fixed steps here always last 0.02 seconds, and as many run as the accumulated scaled
            // time allows; in Unity the step is Time.fixedDeltaTime, which can be changed, and
            // Time.maximumDeltaTime limits how much time one frame may catch up.
            for (Time.fixedAcc += Time.sdt; Time.fixedAcc >= 0.02 - 1e-7; Time.fixedAcc -= 0.02)
            {
                Time.inFixed = true;
                Each(bs, "FixedUpdate");
                Time.inFixed = false;
                Engine.Resume(c => c.wait is WaitForFixedUpdate);
            }
            Each(bs, "Update");
            Engine.Resume(Engine.Ready);
            Each(bs, "LateUpdate");
            Engine.Resume(c => c.wait is WaitForEndOfFrame);
            for (var due = Due(); due.Count > 0; due = Due())
                foreach (var d in due) Engine.Kill(d);
            foreach (var l in loads.Where(l => l.op == null || l.frame < Time.frameCount && l.op.allowSceneActivation).ToList())
            {
                loads.Remove(l);
                Load(l.name, l.mode, l.op);
            }
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (var end = Time.unow + seconds - 1e-6; Time.unow < end && !Application.quit;) Frame(dt);
        }

        /// <summary>True once the game has called Application.Quit.</summary>
        public static bool HasQuit => Application.quit;

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        public static void SetBuildOrder(params string[] sceneNames) { buildOrder.Clear(); buildOrder.AddRange(sceneNames); }

        public static void Send(GameObject target, string message, object arg = null)
        {
            if (!target || !target.activeInHierarchy) return;
            foreach (var c in target.components.ToArray())
            {
                var m = c is MonoBehaviour && !c.dying ? Engine.Find(c.GetType(), message, true) : null; // disabled behaviours get physics messages too, as in Unity
                if (m != null) Engine.Invoke(m, c, arg);
            }
        }

        public static void PressKey(KeyCode key) { Input.held.Add(key); Input.downFrame[key] = Time.frameCount + 1; }

        public static void ReleaseKey(KeyCode key) { Input.held.Remove(key); Input.upFrame[key] = Time.frameCount + 1; }

        static void Each(Behaviour[] bs, string message)
        {
            foreach (var b in bs)
                if (b.live && b.started && !b.dying) Engine.Call(b, message);
        }

        // An object destroyed (with no delay) before its first frame never gets Start, as in Unity.
        static bool Doomed(Component c)
        {
            for (var t = c.transform; t != null; t = t.parent)
                if (Engine.destroys.Any(d => d.at <= Time.now && (d.obj == c || d.obj == t.gameObject))) return true;
            return false;
        }

        static List<Object> Due()
        {
            var due = Engine.destroys.Where(d => d.at <= Time.now).Select(d => d.obj).ToList();
            Engine.destroys.RemoveAll(d => d.at <= Time.now);
            return due;
        }

        static void Load(string name, LoadSceneMode mode, AsyncOperation op)
        {
            var scene = new Scene(name, buildOrder.IndexOf(name));
            if (mode == LoadSceneMode.Single)
            {
                foreach (var g in Engine.all.OfType<GameObject>().Where(g => g.transform.parent == null && !g.keep).ToList()) Engine.Kill(g);
                SceneManager.active = scene;
            }
            SceneLoading?.Invoke(name);
            if (scenes.TryGetValue(name, out var build))
                try { build(); } catch (Exception e) { Debug.LogException(e); }
            if (op != null) op.isDone = true;
            try { SceneManager.Raise(scene, mode); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}
