/*
 * Checks how the save service reads the data folder when it starts: a settings file, SaveFile, and
 * one SaveFileSlotN file per slot, each with short JSON keys. Settings are applied at once to
 * audio, frame rate and cursor. A bad field keeps its default, an unreadable slot file adds
 * nothing, and a missing settings file is written at once. While Steam is up, the cloud copy is
 * read instead of the local one, and writes go to both.
 */
using System.IO;
using System.Linq;
using System.Text;
using Selmenex;
using Selmenex.Achievements;
using Steamworks;
using UnityEngine;
using Xunit;
using static SaveFixture;

public class J02_LoadSaveFilesTests : GameTest
{
    [Fact]
    public void SettingsAndSlotsAreReadFromTheDataFolder()
    {
        // Here fScr and vSync are false, and the test expects a visible cursor and a target frame
        // rate of -1. The missing-file test below expects a hidden cursor and 60 for the defaults.
        Write("SaveFile", "{\"lastVersion\":\"1.0.0.0\",\"hasSeenIntro\":true,\"musVol\":0.4,\"sndVol\":0.25,\"fScr\":false,\"vSync\":false,\"nmesKld\":42,\"achvs\":[0,3]}");
        Write("SaveFileSlot0", "{\"slot\":0,\"scrpCltctd\":120,\"chpsCltctd\":{\"1-1\":[0,1,2]}}");
        Write("SaveFileSlot2", "{\"slot\":2,\"gameBeaten\":true}");
        Scenes.Services();

        var d = SaveGameManager.instance.saveFileData;
        Assert.True(d.hasSeenIntro);
        Assert.Equal(42, d.enemiesKilled);
        Assert.Equal(new[] { AchievementID.Tutorial, AchievementID.Chapter3 }, d.achievements);
        Assert.Equal(0.25f, AudioListener.volume);
        Assert.Equal(0.4f, MusicManager.instance.GetComponent<AudioSource>().volume);
        Assert.Equal(-1, Application.targetFrameRate);
        Assert.True(Cursor.visible);
        // Key -1 is present and null in each test here. Slot 1 has no file, so it has no key.
        Assert.Equal(new[] { -1, 0, 2 }, d.saveSlots.Keys.OrderBy(k => k));
        Assert.Null(d.saveSlots[-1]);
        Assert.Equal(120, d.saveSlots[0].scrapCollected);
        Assert.Equal(3, d.saveSlots[0].totalChipsCollect);
        Assert.True(d.saveSlots[2].gameBeaten);
    }

    [Fact]
    public void TheSlotNumberComesFromTheFileAndABadFieldKeepsItsDefault()
    {
        Write("SaveFile", "{\"musVol\":\"loud\",\"sndVol\":0.25}");
        Write("SaveFileSlot0", "{\"slot\":2,\"scrpCltctd\":\"lots\",\"deathS\":3}");
        Write("SaveFileSlot1", "not json");

        // The slot is keyed by its "slot" field, 2, not by the 0 in the file name. The text "lots"
        // leaves scrap at 0 while deathS still loads 3, and "not json" adds no key for slot 1.
        var d = Manager().saveFileData;
        Assert.Equal(1f, d.musicVolume);
        Assert.Equal(0.25f, d.soundVolume);
        Assert.Equal(new[] { -1, 2 }, d.saveSlots.Keys.OrderBy(k => k));
        Assert.Equal(0, d.saveSlots[2].scrapCollected);
        Assert.Equal(3, d.saveSlots[2].totalDeaths);
    }

    [Fact]
    public void AMissingSettingsFileIsWrittenAtOnceWithDefaults()
    {
        var d = Manager().saveFileData;
        var json = Read("SaveFile");
        Assert.Contains("\"lastVersion\":\"1.0.0.0\"", json);
        Assert.Contains("\"fScr\":true", json);
        Assert.False(Cursor.visible);
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(new[] { -1 }, d.saveSlots.Keys);
    }

    [Theory]
    [InlineData(false, 0.25f)]
    [InlineData(true, 0.75f)]
    public void TheCloudFileIsUsedWhileSteamIsUpAndTheLocalCopyIsAlwaysWritten(bool steam, float volume)
    {
        Write("SaveFile", "{\"musVol\":0.25}");
        // The cloud file holds UTF-16 text with a volume different from the local file's, so the
        // test can tell which copy was read.
        var cloud = Encoding.Unicode.GetBytes("{\"musVol\":0.75}");
        SteamRemoteStorage.FileWrite("SaveFile", cloud, cloud.Length);
        // The cloud file exists in both cases, so only this flag decides which copy is read.
        SteamManager.Initialized = steam;

        var m = Manager();
        Assert.Equal(volume, m.saveFileData.musicVolume);
        // The slot file is always written locally, and to cloud storage only while Steam is up,
        // where its bytes decode as UTF-16 to the same text.
        m.NewGame(1);
        Assert.Contains("\"slot\":1", Read("SaveFileSlot1"));
        Assert.Equal(steam, SteamRemoteStorage.FileExists("SaveFileSlot1"));
        if (steam)
        {
            var bytes = new byte[SteamRemoteStorage.GetFileSize("SaveFileSlot1")];
            SteamRemoteStorage.FileRead("SaveFileSlot1", bytes, bytes.Length);
            Assert.Equal(Read("SaveFileSlot1"), Encoding.Unicode.GetString(bytes));
        }
    }
}
