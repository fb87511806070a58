/*
 * Runs an arcade cabinet menu. Start reads the saved arcade collectables to find which mini-games
 * are unlocked, sets up one button per assigned game, and shows either the select screen or the
 * under-construction panel. SelectGame hides the camera and menu and starts a game. In Update,
 * Pause leaves a running game and adds its scrap reward to a running total, or, from the menu,
 * shuts the machine down with that total.
 */
using UnityEngine;
using Rewired;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class ArcadeSelect : MonoBehaviour
    {
    public EventSystem eventSystem;
    public GameObject camera, gameSelect;
    public MiniGameLogic[] games;
    public Animator[] visualAnimators;

    public GameObject underConstruction, selectScreen;

    public List<Button> options;

    private MiniGameLogic activeGame;
    private Rewired.Player _controller;

    private List<int> availableGames = new List<int>();

    /// <summary>
    /// Scrap from every game played this session; it is passed to ShutDown and then set back to
    /// zero.
    /// </summary>
    private int _cumReward;

    void Start(){
        {
            List<string> val;
            if (SaveGameManager.activeSlot.specialCollectables.TryGetValue(SpecialCollectableType.Arcade, out val))
            {
                foreach (var c in val)
                {
                    // Only the first character of each saved string is read, as a 1-based game
                    // number: "3" gives index 2, and a non-digit is skipped.
                    if (int.TryParse(c[0].ToString(), out int index))
                    {
                        index = index - 1;
                        if (index >= 0 && index < games.Length) availableGames.Add(index);
                    }
                }
            }
        }

        if(!eventSystem) eventSystem = FindObjectOfType<EventSystem>();
        _controller = ReInput.players.SystemPlayer;
        for(int i = 0; i < options.Count; ++i){
            if(i < games.Length && games[i]){
                options[i].gameObject.SetActive(true);
                // A button is shown for each assigned game, but only unlocked games can be
                // clicked.
                options[i].interactable = availableGames.Contains(i);
                options[i].GetComponentInChildren<UnityEngine.UI.Text>().text = games[i].titleString;
            } else {
                options[i].gameObject.SetActive(false);
            }
        }

        eventSystem.SetSelectedGameObject(null);
        eventSystem.SetSelectedGameObject(options[0].gameObject);
        selectScreen.gameObject.SetActive(availableGames.Count > 0);
        underConstruction.gameObject.SetActive(availableGames.Count <= 0);
    }

    void Update(){
        if(_controller.GetButtonDown("Pause")){
            if(activeGame && activeGame.gameObject.activeInHierarchy){
                // The reward is read before Reset is called on the game.
                _cumReward += activeGame.GetScrapReward();
                activeGame.Reset();
                activeGame.gameObject.SetActive(false);
                activeGame = null;
                camera.SetActive(true);
                gameSelect.SetActive(true);
                eventSystem.SetSelectedGameObject(null);
                eventSystem.SetSelectedGameObject(options[0].gameObject);
            } else {
                FindObjectOfType<Selmenex.ArcadeMachine>().ShutDown(_cumReward);
                _cumReward = 0;
            }
        }
    }

    public void SelectGame(int i){
        if(activeGame && activeGame.gameObject.activeInHierarchy){
            return;
        }

        if(_controller.GetButton("Pause")){
            return;
        }

        if(i >= 0 && i < games.Length){
            camera.SetActive(false);
            gameSelect.SetActive(false);
            activeGame = games[i];
            activeGame.gameObject.SetActive(true);
            activeGame.Reset();
        }
    }
}
