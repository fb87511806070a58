/*
 * Saves and loads text as files named key + ".dat" in Unity's persistent data folder, overwriting
 * on write. Read hands the file text to the callback, or an empty string when no file exists, and
 * Delete does nothing for a missing file. Initialize fills persistentDataPath, so it must run
 * before any Read, Write or Delete.
 */
using System.IO;
using UnityEngine;

public class FileService
{
    #region Fields

    public string persistentDataPath;
    public bool busy { get; protected set; }

    #endregion

    public virtual void Initialize()
    {
        persistentDataPath = Application.persistentDataPath;
    }

    public virtual void OnDestroy()
    {
        //Override and use
    }

    public virtual void Read(string key, System.Func<string, bool> callback)
    {
        // The same path formula appears in Write and Delete, so a change to naming must be made in
        // all three or reads will miss written files.
        var filePath = persistentDataPath + Path.DirectorySeparatorChar + key + ".dat";
        if (File.Exists(filePath))
        {
            var json = File.ReadAllText(filePath);
            // The callback's bool result is ignored.
            callback.Invoke(json);
        }
        else
        {
            callback.Invoke(string.Empty);
        }
    }

    public virtual void Write(string key, string value)
    {
        File.WriteAllText(persistentDataPath + Path.DirectorySeparatorChar + key + ".dat", value);
    }

    public virtual void Delete(string key)
    {
        string path = persistentDataPath + Path.DirectorySeparatorChar + key + ".dat";
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}
