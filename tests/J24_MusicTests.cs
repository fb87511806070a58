/*
 * Drives MusicManager and the jukebox with stems set up by Arcade, and checks stems, volume, beat
 * callbacks, fades and loop points. A track plays as one AudioSource per stem on the MusicManager
 * object, read through Sources. Timing checks rest on the track's BPM: at 150 BPM a quarter note
 * is 0.4 seconds, so Run lengths map to beat counts.
 */
using System.Collections.Generic;
using System.Linq;
using Selmenex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class J24_MusicTests : GameTest
{
    /// <summary>
    /// One AudioSource per stem of the current track, in component order.
    /// </summary>
    static AudioSource[] Sources => MusicManager.instance.GetComponents<AudioSource>();

    [Fact]
    public void MusicEngineAndJukebox()
    {
        Arcade.Services();
        Arcade.Stems();
        // Volume 0.3 is set before the jukebox opens, and every stem started later must play at
        // it.
        SaveGameManager.instance.saveFileData.musicVolume = 0.3f;
        MusicManager.instance.RefreshVolume();
        var player = Scenes.LevelPlayer(Arcade.Prefabs);
        player.gameObject.SetActive(true);
        player.EnableInput();
        // One disc, for 2-1, is collected, giving the "1/21" count.
        SaveGameManager.activeSlot.specialCollectables[SpecialCollectableType.Disc] = new List<string> { "2-1" };
        var jukebox = Arcade.Jukebox();
        MusicManager.Play(MusicTrack.Bar);
        // Opening the jukebox pauses the game and disables player input; on the first page three
        // of the first four options are active.
        jukebox.ShowJukeBox();
        Assert.Equal(0, Time.timeScale);
        Assert.False(player.enableInput);
        Assert.Equal("1/21\nCOLLECTED", jukebox.collectedText.text);
        Assert.Equal(new[] { true, true, true, false }, jukebox.currentPageOptions.Take(4).Select(o => o.gameObject.activeSelf));
        jukebox.NextPage();
        Assert.Equal("B3\nChapter 2A", jukebox.currentPageOptions[2].GetComponentInChildren<TextMeshProUGUI>().text);
        // B4 leaves Play disabled, while B3 enables it and lights the B button.
        jukebox.SetLetter("B");
        jukebox.SetNumber(4);
        Assert.False(jukebox.playButton.interactable);
        jukebox.SetNumber(3);
        Assert.True(jukebox.playButton.interactable);
        Assert.Equal("B on", jukebox.letterButtons[1].GetComponentInChildren<Image>().sprite.name);
        // Play waits: 0.5 seconds later nothing plays, and by 1.1 seconds all three Chapter2A
        // stems play at 0.3.
        jukebox.Play();
        Run(0.5f);
        Assert.False(MusicManager.IsPlaying);
        Run(0.6f);
        Assert.Equal(MusicTrack.Chapter2A, MusicManager.instance.currentTrack);
        Assert.Equal(new[] { "Chapter2A 0", "Chapter2A 1", "Chapter2A 2" }, Sources.Select(s => s.clip.name));
        Assert.All(Sources, s => { Assert.True(s.isPlaying); Assert.Equal(0.3f, s.volume); });
        Assert.Equal("NOW PLAYING:\nChapter 2A", jukebox.nowPlayingText.text);
        // Cancel closes the jukebox and restores time scale 1 and input.
        Press("Cancel");
        Assert.Equal(1, Time.timeScale);
        Assert.True(player.enableInput);
        Assert.False(jukebox.gameObject.activeSelf);
        // With a speakeasy sequence set, the NPC is disabled while the jukebox is open, and D5
        // closes the jukebox, re-enables the NPC and starts its dialogue.
        jukebox.duke = Arcade.Go("Duke", null).AddComponent<NPC>();
        jukebox.speakEasySequence = jukebox.duke.gameObject.AddComponent<DialogueSequence>();
        jukebox.speakEasySequence.messages = new[] { new Selmenex.UI.DialogConfig { text = "Welcome to the speakeasy." } };
        jukebox.ShowJukeBox();
        Assert.False(jukebox.duke.enabled);
        jukebox.SetLetter("D");
        jukebox.SetNumber(5);
        Assert.True(jukebox.playButton.interactable);
        jukebox.Play();
        Assert.False(jukebox.gameObject.activeSelf);
        Assert.True(jukebox.duke.enabled);
        Assert.True(Selmenex.UI.UIManager.instance.dialogPanel.showing);
    }

    [Fact]
    public void BeatCallbacksFireOnTheirStepsAndMeasuresOnlyWhileEnabledAndUnpaused()
    {
        Arcade.Services();
        int first = 0, twoAndFour = 0, everyOther = 0;
        var beats = Scenes.Inactive("Beats").AddComponent<MusicEvent>();
        // Steps count quarter notes in a measure: the first callback fires on step 0, the second
        // on steps 1 and 3, the third on step 0 of every second measure.
        beats.callbacks = new[] { new MusicCallback(() => first++, Note.QuarterNote, new[] { 0 }),
            new MusicCallback(() => twoAndFour++, Note.QuarterNote, new[] { 1, 3 }),
            new MusicCallback(() => everyOther++, Note.QuarterNote, new[] { 0 }) { measureMod = 2 } };
        beats.gameObject.SetActive(true);
        MusicManager.Play(MusicTrack.Jaunty);
        Assert.Equal(150, MusicManager.instance.BPM);
        // At 150 BPM a quarter note lasts 0.4 seconds, so 6.5 seconds hold 16 beats, four
        // measures: 4, 8 and 2 calls.
        Run(6.5f);
        Assert.Equal((4, 8, 2), (first, twoAndFour, everyOther));
        // Neither 3.2 seconds at time scale 0 nor 3.2 seconds with the event disabled, two
        // measures each, adds a call.
        Time.timeScale = 0;
        Run(3.2f);
        Time.timeScale = 1;
        beats.enabled = false;
        Run(3.2f);
        Assert.Equal((4, 8, 2), (first, twoAndFour, everyOther));
    }

    [Fact]
    public void ABeatCallbackThatTurnsItsEventOffLeavesTheOthersOnTheBeat()
    {
        Arcade.Services();
        int once = 0, every = 0;
        var stopper = Scenes.Inactive("Stopper").AddComponent<MusicEvent>();
        // Stopper disables its own event inside its first callback; the other event still gets
        // that same beat, so every is 1 when once first changes.
        stopper.callbacks = new[] { new MusicCallback(() => { once++; stopper.enabled = false; }, Note.QuarterNote, new[] { 0, 1, 2, 3 }) };
        var beats = Scenes.Inactive("Beats").AddComponent<MusicEvent>();
        beats.callbacks = new[] { new MusicCallback(() => every++, Note.QuarterNote, new[] { 0, 1, 2, 3 }) };
        stopper.gameObject.SetActive(true);
        beats.gameObject.SetActive(true);
        MusicManager.Play(MusicTrack.Jaunty);
        while (once == 0) Frame();
        Assert.Equal(1, every);
        // 1.3 more seconds hold three more beats at 0.4 each, so every reaches 4 while once stays
        // 1.
        Run(1.3f);
        Assert.Equal((1, 4), (once, every));
    }

    [Fact]
    public void FadeToTrackSilencesThePlayingTrackThenStartsTheNextAndPlayPreviousGoesBack()
    {
        Arcade.Services();
        MusicManager.Play(MusicTrack.Hub);
        var volume = MusicManager.volume;
        Run(1f);
        // The fade halves the volume about 0.5 seconds in, stops the track with the source back at
        // full volume by 1.1 seconds, and has Bar playing by 1.6 seconds.
        MusicManager.FadeToTrack(MusicTrack.Bar);
        Run(0.5f);
        Assert.InRange(Sources[0].volume, volume * 0.4f, volume * 0.6f);
        Run(0.6f);
        Assert.False(MusicManager.IsPlaying);
        Assert.Equal(volume, Sources[0].volume);
        Run(0.5f);
        Assert.Equal(MusicTrack.Bar, MusicManager.instance.currentTrack);
        Assert.True(MusicManager.IsPlaying);
        // PlayPrevious returns to Hub, the track played before Bar, within 1.6 seconds.
        MusicManager.PlayPrevious();
        Run(1.6f);
        Assert.Equal(MusicTrack.Hub, MusicManager.instance.currentTrack);
        Assert.Equal("Hub", Sources[0].clip.name);
    }

    [Fact]
    public void LoopPointsAndTheAscentTempoKeepThePlace()
    {
        Arcade.Services();
        // Stems are built with a loop point of 2; after 8.5 seconds each stem's sample position
        // must lie in 2400..2600.
        Arcade.Stems(loopPoint: 2);
        MusicManager.Play(MusicTrack.Hub);
        Run(8.5f);
        Assert.All(Sources, s => Assert.InRange(s.timeSamples, 2400, 2600));
        MusicManager.Stop();
        // Ascent starts on one stem only; after 2 seconds UpdateBPM(170) switches to the Ascent 2
        // clip near the same sample position, about 2000.
        MusicManager.Play(MusicTrack.Ascent);
        Assert.False(Sources[1].isPlaying);
        Run(2f);
        MusicManager.UpdateBPM(170);
        Assert.Equal("Ascent 2", Sources[0].clip.name);
        Assert.Equal(170, MusicManager.instance.BPM);
        Assert.InRange(Sources[0].timeSamples, 1950, 2050);
        // Playing Ascent again keeps Ascent 2, and a BPM of 155 returns to Ascent 1 with the BPM
        // set to 150, not 155.
        MusicManager.Play(MusicTrack.Ascent);
        Assert.Equal("Ascent 2", Sources[0].clip.name);
        MusicManager.UpdateBPM(155);
        Assert.Equal(("Ascent 1", 150.0), (Sources[0].clip.name, MusicManager.instance.BPM));
    }
}
