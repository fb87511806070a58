// Stands in for the Steam library's start-up helper SteamManager (global namespace); Reset() is stand-in-only.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    // False: no Steam client here, unless a test sets it.
    public static bool Initialized { get; set; }

    // Stand-in only: empties the in-memory cloud files and achievement flags and marks Steam not initialized.
    public static void Reset()
    {
        SteamRemoteStorage.Clear();
        SteamUserStats.Clear();
        Initialized = false;
    }
}
