using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>The save service as a scene holds it, and the files of the data folder.</summary>
public static class SaveFixture
{
    public static SaveGameManager Manager()
    {
        var g = new GameObject("SaveGameManager");
        g.SetActive(false);
        var m = g.AddComponent<SaveGameManager>();
        g.SetActive(true);
        return m;
    }

    public static string Path(string key) => System.IO.Path.Combine(Application.persistentDataPath, key + ".dat");

    public static string Read(string key) => File.ReadAllText(Path(key));

    public static void Write(string key, string json) => File.WriteAllText(Path(key), json);

    /// <summary>The file once the save thread has written the expected part (it sets saving only once it runs).</summary>
    public static string Saved(string key, string part)
    {
        for (int i = 0; i < 300 && !(File.Exists(Path(key)) && Read(key).Contains(part)); i++) Thread.Sleep(10);
        while (SaveGameManager.instance.saving) Thread.Sleep(10);
        return Read(key);
    }
}
