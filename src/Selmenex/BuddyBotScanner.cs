/*
 * Runs the scripted scan cutscene. The player is walked onto the scanner, frozen and scanned; the
 * printer then produces the buddy bot, and control is returned. SkipScanning jumps straight to
 * that end state, while the full routine also records a save flag when it finishes.
 */
using System.Collections;
using System.Collections.Generic;
using Selmenex;
using Selmenex.UI;
using C = Selmenex;
using UnityEngine;

namespace Selmenex {

public class BuddyBotScanner : MonoBehaviour
{
    public BuddyBotPrinter printer;

    private Animator _anim;

    // Start is called before the first frame update
    void Start()
    {
        if (!printer)
            printer = FindObjectOfType<BuddyBotPrinter>();

        _anim = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Scan()
    {
        StartCoroutine(ScanRoutine());
    }

    public void SkipScanning()
    {
        // Places the player 0.22 units above the scanner and goes straight to the printed state.
        Player.instance.transform.position = transform.position + Vector3.up * 0.22f;
        printer.FinishPrinting();
        GetComponentInChildren<TagEventTrigger>().enabled = false;
    }

    IEnumerator ScanRoutine()
    {
        var playerAnim = Player.instance.GetComponent<Animator>();
        
        UIManager.Letterbox();
        printer.buddyBot.DisableInput();
        Player.instance.DisableInput();

        bool done = false;
        Player.instance.ScriptedWalk(transform.position, 1, () =>
        {
            Player.instance.SetFacing(true);
            // Stopping the player's animator in the walk callback holds its pose through the scan.
            // It is turned back on before the bot is revealed.
            playerAnim.enabled = false;
            done = true;
        }, 0);

        while (!done)
            yield return null;

        // Realtime waits keep the cutscene timing independent of Time.timeScale.
        yield return new WaitForSecondsRealtime(1);

        Player.instance.enabled = false;

        yield return new WaitForSecondsRealtime(0.3f);

        _anim.SetTrigger("Scan");

        yield return new WaitForSecondsRealtime(2);

        printer.Print();


        yield return new WaitForSecondsRealtime(4.5f);

        playerAnim.enabled = true;

        printer.FinishPrinting();

        yield return new WaitForSecondsRealtime(0.5f);

        Player.instance.enabled = true;
        Player.instance.EnableInput();

        UIManager.ReleaseLetterbox();

        GetComponent<SetSaveData>().SetDataBoolTrue("ShouldSkipBuddyBot");
    }
}
}
