/*
 * Plays cutscenes built from Stage event helpers and checks their effects at points between
 * events. The tests look at event order, time scale, player input, letterbox, camera target,
 * dialog panel and the loaded scene. A cutscene starts with Play and is advanced with Run or
 * Frame.
 */
using System.Collections.Generic;
using Selmenex;
using Selmenex.UI;
using Selmenex.UI.HUD;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Stage;

public class J36_CutsceneTests : GameTest
{
    [Fact]
    public void CutsceneRunsItsEventsInOrderThenGivesBackTimeAndInput()
    {
        var player = Enter();
        var log = new List<string>();
        // The wait counts even though time scale is 0. The 1 s wait ends between 0.9 s and 1.1 s,
        // the 0.5 scale is set by 1.3 s, and the 2-unit walk and onComplete finish by 4.1 s.
        var cs = Scripted("Intro", Wait(1), Do(() => log.Add("event")), TimeScale(0.5f), Walk(new Vector2(2, 0)), Do(() => log.Add("walked")));
        cs.letterbox = true;
        cs.onComplete.AddListener(() => log.Add("complete"));
        cs.Play();
        Frame();
        // One frame after Play, time is stopped, input is off and the letterbox is showing.
        Assert.True(CutsceneController.instance.showing);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(player.enableInput);
        Assert.True(UIManager.instance.letterboxVisible);
        Run(0.9f);
        Assert.Empty(log);
        Run(0.2f);
        Assert.Equal(new[] { "event" }, log);
        Run(0.2f);
        Assert.Equal(0.5f, Time.timeScale);
        Run(2.8f);
        Assert.Equal(2f, player.transform.position.x, 2);
        Assert.Equal(new[] { "event", "walked", "complete" }, log);
        // Time scale and letterbox are restored at the end, but input only returns two frames
        // later.
        Assert.Equal(1f, Time.timeScale);
        Assert.False(UIManager.instance.letterboxVisible);
        Frame(2);
        Assert.True(player.enableInput);
        Assert.False(CutsceneController.instance.showing);
    }

    [Fact]
    public void ANewCutsceneCutsOffTheRunningOneAndItsFinish()
    {
        var player = Enter();
        var log = new List<string>();
        var first = Scripted("First", Wait(5), Do(() => log.Add("first event")));
        first.onComplete.AddListener(() => log.Add("first complete"));
        var second = Scripted("Second", Wait(0.5f));
        second.onComplete.AddListener(() => log.Add("second complete"));
        first.Play();
        Run(1f);
        // Played 1 s into the first cutscene's 5 s wait, this drops the first: neither its event
        // nor its onComplete ever runs.
        second.Play();
        Run(6f);
        Assert.Equal(new[] { "second complete" }, log);
        Assert.True(player.enableInput);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(CutsceneController.instance.showing);
    }

    [Fact]
    public void ASceneEventLoadsTheSceneAndNothingAfterItRuns()
    {
        Enter();
        var ran = false;
        // The event after LoadScene never runs, and the controller is not showing after the load.
        Scripted("ToOffices", LoadScene("Offices_1"), Do(() => ran = true)).Play();
        Run(0.5f);
        Assert.Equal("Offices_1", SceneManager.GetActiveScene().name);
        Assert.False(ran);
        Assert.False(CutsceneController.instance.showing);
    }

    [Fact]
    public void CameraFocusesOnATargetThenFollowsThePlayerAgain()
    {
        var player = Enter();
        var spot = Obj("Monitor").transform;
        spot.position = new Vector3(20, 3, 0);
        var focus = Cam(ScriptedEvent.CameraActionType.Focus);
        focus.cameraInfo.targetTransform = spot;
        // A focusTime of 0.5 fits inside the 1 s wait, so after 1 s the camera is on (20, 3).
        focus.cameraInfo.focusTime = 0.5f;
        var hud = Cam(ScriptedEvent.CameraActionType.HUD);
        var cs = Scripted("Look", focus, hud, Wait(1));
        cs.Play();
        Run(1f);
        var cam = TargetCamera.instance.transform.position;
        Assert.Equal(20f, cam.x, 2);
        Assert.Equal(3f, cam.y, 2);
        Assert.True(Plays(UIManager.instance.HUD.GetComponentInChildren<HealthBar>(), "Hide"));
        Run(1f);
        // Once the cutscene ends, the target is the player again and the camera moves back below x
        // 2.
        Assert.Same(player.transform, TargetCamera.instance.target);
        Assert.True(TargetCamera.instance.transform.position.x < 2f);
    }

    [Fact]
    public void NpcSpeaksUntilDismissedThenWalksWhileTimeIsStopped()
    {
        Enter();
        var g = Inactive("Doc");
        g.transform.position = new Vector3(3, 0, 0);
        var npc = g.AddComponent<NPC>();
        g.SetActive(true);
        // The line is shown in upper case, and the NPC stays at x 3 until Submit is pressed.
        var speak = new ScriptedEvent { type = ScriptedEventType.NPC, npcInfo = { target = npc, dialogue = new[] { new DialogConfig { text = "Hold it." } } } };
        var walk = new ScriptedEvent { type = ScriptedEventType.NPC, npcInfo = { actionType = ScriptedEvent.NPCActionType.Move, target = npc, moveVector = new Vector2(-2, 0) } };
        Scripted("Talk", speak, walk).Play();
        Run(3f);
        var panel = UIManager.instance.dialogPanel;
        Assert.True(panel.showing);
        Assert.Contains("HOLD IT.", panel.speechText.text);
        Assert.Equal(3f, npc.transform.position.x);
        Press("Submit");
        // After dismissal the -2 move takes the NPC from x 3 to 1, even though time is stopped.
        Run(2f);
        Assert.False(panel.showing);
        Assert.Equal(1f, npc.transform.position.x);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(CutsceneController.instance.showing);
    }

    [Fact]
    public void AnNpcLineWithAnAutoDismissTimeClosesByItselfWhileTimeIsStopped()
    {
        var player = Enter();
        var g = Inactive("Doc");
        var npc = g.AddComponent<NPC>();
        g.SetActive(true);
        var ran = false;
        // autoDismissTime closes the panel with no button press; the next event then runs and
        // input returns.
        var speak = new ScriptedEvent { type = ScriptedEventType.NPC, npcInfo = { target = npc, autoDismissTime = 1f, dialogue = new[] { new DialogConfig { text = "Go!" } } } };
        Scripted("Rush", speak, Do(() => ran = true)).Play();
        Run(1f);
        Assert.True(UIManager.instance.dialogPanel.showing);
        Run(3f);
        Assert.False(UIManager.instance.dialogPanel.showing);
        Assert.True(ran);
        Assert.True(player.enableInput);
    }
}
