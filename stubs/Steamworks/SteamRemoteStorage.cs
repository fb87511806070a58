// Stands in for Steamworks.SteamRemoteStorage: cloud files kept in memory within a 100 MB quota (thread-safe; saves run off the main thread).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamRemoteStorage
    {
        /// <summary>
        /// A fixed 100 MB quota, where Steam reports the quota set for the app.
        /// </summary>
        const ulong Quota = 100UL * 1024 * 1024;
        static readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();

        internal static void Clear() { lock (_files) _files.Clear(); }

        static ulong Used() { return (ulong)_files.Values.Sum(f => (long)f.Length); }

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            lock (_files)
            {
                ulong old = _files.TryGetValue(pchFile, out var f) ? (ulong)f.Length : 0;
                if (cubData < 0 || cubData > pvData.Length || Used() - old + (ulong)cubData > Quota) return false;
                var copy = new byte[cubData];
                Array.Copy(pvData, copy, cubData);
                _files[pchFile] = copy;
                return true;
            }
        }

        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            lock (_files)
            {
                if (!_files.TryGetValue(pchFile, out var f)) return 0;
                int n = Math.Min(Math.Min(cubDataToRead, f.Length), pvData.Length);
                Array.Copy(f, pvData, n);
                return n;
            }
        }

        public static bool FileExists(string pchFile) { lock (_files) return _files.ContainsKey(pchFile); }
        public static bool FileDelete(string pchFile) { lock (_files) return _files.Remove(pchFile); }
        public static int GetFileSize(string pchFile) { lock (_files) return _files.TryGetValue(pchFile, out var f) ? f.Length : 0; }

        public static bool GetQuota(out ulong pnTotalBytes, out ulong puAvailableBytes)
        {
            lock (_files)
            {
                pnTotalBytes = Quota;
                puAvailableBytes = Quota - Used();
                return true;
            }
        }

        /// <summary>
        /// Both cloud switches are fixed on here; Steam reports the account's and the app's actual
        /// settings.
        /// </summary>
        public static bool IsCloudEnabledForAccount() { return true; }
        public static bool IsCloudEnabledForApp() { return true; }
    }
}
