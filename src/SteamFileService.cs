/*
 * Stores save text in Steam Remote Storage when Steam is initialized and cloud saves are enabled
 * for both app and account, and otherwise uses the local FileService files. Write and Delete
 * always act on the local .dat file too, so a local copy is kept beside the cloud one, while Read
 * uses only the cloud whenever it is available. Text is stored as UTF-16 bytes through
 * Encoding.Unicode, so reads must decode the same way.
 */
using System.Text;
using Steamworks;
using UnityEngine;

public class SteamFileService : FileService
{
    public override void Read(string key, System.Func<string, bool> callback)
    {

        if (SteamReady())
        {
            var fileExists = SteamRemoteStorage.FileExists(key);
            if (fileExists)
            {
                var size = SteamRemoteStorage.GetFileSize(key);
                var bytes = new byte[size];
                var readSize = SteamRemoteStorage.FileRead(key, bytes, bytes.Length);
                // The whole buffer sized from GetFileSize is decoded.
                var json = Encoding.Unicode.GetString(bytes);
                callback(json);
            }
            else
            {
                // A cloud miss passes null, whereas the local fallback passes an empty string, so
                // callers must handle both.
                callback(null);
            }
        }
        else
        {
            base.Read(key, callback);
        }
    }

    public override void Write(string key, string value)
    {
        if (SteamReady())
        {
            var bytes = Encoding.Unicode.GetBytes(value);
            ulong totalBytes, availableBytes;
            // The quota is read only to be logged if the write fails.
            SteamRemoteStorage.GetQuota(out totalBytes, out availableBytes);

            if (!SteamRemoteStorage.FileWrite(key, bytes, bytes.Length))
            {
                Debug.Log("Total Bytes: " + totalBytes);
                Debug.Log("Available Bytes: " + availableBytes);
                Debug.Log("SteamRemoteStorage.FileWrite(" + key + ", bytes, " + bytes.Length + ")");
                Debug.LogError("SteamRemoteStorage.FileWrite failed");
            }
        }

        // Runs whether or not the cloud write succeeded or was tried.
        base.Write(key, value);
    }

    public override void Delete(string key)
    {
        if (SteamReady())
        {
            SteamRemoteStorage.FileDelete(key);
        }

        base.Delete(key);
    }
    
    /// <summary>
    /// Tests initialization, then app cloud setting, then account setting, logging the first one
    /// that fails; it runs on every Read, Write and Delete, so the log repeats.
    /// </summary>
    public bool SteamReady()
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogError("SteamManager is Not Initialized");
            return false;
        }

        if (!SteamRemoteStorage.IsCloudEnabledForApp())
        {
            Debug.LogWarning("Cloud Storage Not Enabled For App");
            return false;
        }

        if (!SteamRemoteStorage.IsCloudEnabledForAccount())
        {
            Debug.LogWarning("Cloud Storage Not Enabled For Account");
            return false;
        }

        return true;
    }
}
