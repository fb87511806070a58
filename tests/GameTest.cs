using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a fresh engine, controller, Steam and data folder; objects are built as a scene holds them.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Directory.CreateDirectory(DataPath);
        EngineHost.Reset(DataPath);
        Rewired.ReInput.Reset();
        SteamManager.Reset();
        Time.timeScale = 1;
    }

    public void Dispose()
    {
        WaitForSave();
        EngineHost.Reset();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }

    protected static Rewired.Player Pad => Rewired.ReInput.players.GetSystemPlayer();

    protected static void Frame(int count = 1) { for (int i = 0; i < count; i++) EngineHost.Frame(); }

    protected static void Run(float seconds) => EngineHost.Run(seconds);

    /// <summary>Presses an action for one frame, then lets it go.</summary>
    protected static void Press(string action)
    {
        Pad.Press(action);
        EngineHost.Frame();
        Pad.Release(action);
    }

    /// <summary>An inactive object: add its components, set their fields, then SetActive(true), as a scene load does.</summary>
    protected static GameObject Inactive(string name, Transform parent = null)
    {
        var g = new GameObject(name);
        g.SetActive(false);
        if (parent) g.transform.SetParent(parent, false);
        return g;
    }

    protected static GameObject Obj(string name, Transform parent = null)
    {
        var g = new GameObject(name);
        if (parent) g.transform.SetParent(parent, false);
        return g;
    }

    /// <summary>Sets a field, private or not, anywhere in the object's class chain (what the inspector would set).</summary>
    protected static void Set(object o, string field, object value) => Field(o.GetType(), field).SetValue(o, value);

    protected static T Get<T>(object o, string field) => (T)Field(o.GetType(), field).GetValue(o);

    protected static void SetStatic(Type t, string field, object value) => Field(t, field).SetValue(null, value);

    /// <summary>Calls a method, private or not (a message or an animation event).</summary>
    protected static object Call(object o, string method, params object[] args)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                null, Array.ConvertAll(args, a => a.GetType()), null);
            if (m != null) return m.Invoke(o, args);
        }
        throw new MissingMethodException(o.GetType().Name, method);
    }

    static FieldInfo Field(Type t, string name)
    {
        for (; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        throw new MissingFieldException(name);
    }

    /// <summary>The save runs on a background thread: wait for it before reading files.</summary>
    protected static void WaitForSave()
    {
        var s = SaveGameManager.instance;
        if (!s) return;
        Thread.Sleep(20); // a save thread started this frame may not have begun yet
        for (int i = 0; i < 500 && s.saving; i++) Thread.Sleep(10);
    }
}
