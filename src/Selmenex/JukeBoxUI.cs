/*
 * Jukebox menu where the player picks a letter and a number to play a music track. songCodes maps
 * codes to tracks. A1 to A3 are always available, and other codes unlock when a disc level ID in
 * the save maps through levelIDToCode to a track. ShowJukeBox rebuilds the available list, freezes
 * time and player input, and fills pages A, B and C plus the disc row. Play is enabled only for an
 * available code or D5; D5 instead closes the menu and starts a dialogue sequence. Cancel or
 * ExitJukeBox restores time, input and the NPC.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selmenex
{
	public class JukeBoxUI : MonoBehaviour
	{
		public NPC duke;
		public DialogueSequence speakEasySequence;
		public AudioClip discChangeSound;
		public Sprite collectedDisc;
		public Sprite missingDisc;
		public HorizontalLayoutGroup discGroup;
		public Image discTemplate;
		public Material discA;
		public Material discB;
		public Material discC;
		public Material discD;
		public Material discE;
		public Sprite[] disabledLetters;
		public Sprite[] disabledNumbers;
		public Sprite[] enabledLetters;
		public Sprite[] enabledNumbers;
		public Text nowPlayingText;
		public Text collectedText;
		public Button prevPage;
		public Button nextPage;
		public Button playButton;
		public Image[] currentPageOptions;
		public Button[] letterButtons;
		public Button[] numberButtons;
		/// <summary>
		/// System player from Rewired, read in Update for the Cancel button.
		/// </summary>
		private Rewired.Player _controller;
		private int _currentPage;
		/// <summary>
		/// The current selection is joined as letter plus number; for example, "B" and 3 give "B3".
		/// </summary>
		private string _currentLetter = "A";
		private int _currentNumber = 1;
		/// <summary>
		/// Holds the template as its first disc image. SyncDiscs clones more as needed and reuses
		/// them on later openings.
		/// </summary>
		private List<Image> _discs = new List<Image>();
		/// <summary>
		/// True while PlayRoutine runs. It blocks Cancel and stops TogglePlay from changing the
		/// Play button.
		/// </summary>
		private bool _trackChanging;
		private const string _speakEasyPassword = "D5";
		private List<string> _availableSongs = new List<string>();

		private readonly Dictionary<string, MusicTrack> songCodes = new Dictionary<string, MusicTrack>
		{
			{
				"A1",
				MusicTrack.Title
			},
			{
				"A2",
				MusicTrack.Bar
			},
			{
				"A3",
				MusicTrack.Hub
			},
			{
				"A4",
				MusicTrack.Outside
			},
			{
				"A5",
				MusicTrack.Doc
			},
			{
				"A6",
				MusicTrack.Fortune
			},
			{
				"A7",
				MusicTrack.Armory
			},
			{
				"A8",
				MusicTrack.Chapter1A
			},
			{
				"B1",
				MusicTrack.Chapter1B
			},
			{
				"B2",
				MusicTrack.Boss1
			},
			{
				"B3",
				MusicTrack.Chapter2A
			},
			{
				"B4",
				MusicTrack.Chapter2B
			},
			{
				"B5",
				MusicTrack.Boss2
			},
			{
				"B6",
				MusicTrack.Chapter3A
			},
			{
				"B7",
				MusicTrack.Chapter3B
			},
			{
				"B8",
				MusicTrack.Boss3
			},
			{
				"C1",
				MusicTrack.Chapter4A
			},
			{
				"C2",
				MusicTrack.Chapter4B
			},
			{
				"C3",
				MusicTrack.Boss4
			},
			{
				"C4",
				MusicTrack.Office
			},
			{
				"C5",
				MusicTrack.HerbsTheme
			},
			{
				"C6",
				MusicTrack.HermansLament
			},
			{
				"C7",
				MusicTrack.Ascent
			},
			{
				"C8",
				MusicTrack.Credits
			}
		};

		/// <summary>
		/// Values are tracks, not codes, so RefreshAvailableSongs finds each code by searching
		/// songCodes for that track.
		/// </summary>
		private readonly Dictionary<string, MusicTrack> levelIDToCode = new Dictionary<string, MusicTrack>
		{
			{
				"HubExterior",
				MusicTrack.Outside
			},
			{
				"1-1",
				MusicTrack.Chapter1A
			},
			{
				"1-2",
				MusicTrack.Chapter1B
			},
			{
				"2-1",
				MusicTrack.Chapter2A
			},
			{
				"2-3",
				MusicTrack.Chapter2B
			},
			{
				"3-1",
				MusicTrack.Chapter3A
			},
			{
				"3-4",
				MusicTrack.Chapter3B
			},
			{
				"4-2",
				MusicTrack.Chapter4B
			},
			{
				"4-3",
				MusicTrack.Chapter4A
			},
			{
				"HubReentry",
				MusicTrack.Ascent
			},
			{
				"Office",
				MusicTrack.Office
			},
			{
				"Doc",
				MusicTrack.Doc
			},
			{
				"Armory",
				MusicTrack.Armory
			},
			{
				"Madam",
				MusicTrack.Fortune
			},
			{
				"Boss1",
				MusicTrack.Boss1
			},
			{
				"Boss2",
				MusicTrack.Boss2
			},
			{
				"Boss3",
				MusicTrack.Boss3
			},
			{
				"Boss4",
				MusicTrack.Boss4
			},
			{
				"HerbsTheme",
				MusicTrack.HerbsTheme
			},
			{
				"HermansLament",
				MusicTrack.HermansLament
			},
			{
				"Credits",
				MusicTrack.Credits
			}
		};

		private readonly List<string> defaultSongs = new List<string> { "A1", "A2", "A3" };

		private void Awake()
		{
			_controller = ReInput.players.GetSystemPlayer();
			_discs.Add(discTemplate);
		}

		public void RefreshAvailableSongs()
		{
			_availableSongs.Clear();
			_availableSongs.AddRange(defaultSongs);
			SaveSlotData activeSlot = global::SaveGameManager.activeSlot;
			// With no slot or no Disc entry, only the default songs stay available.
			if (activeSlot == null || !activeSlot.specialCollectables.TryGetValue(SpecialCollectableType.Disc, out var discLevels))
			{
				return;
			}
			foreach (string levelID in discLevels)
			{
				if (levelIDToCode.TryGetValue(levelID, out var track))
				{
					// When no code matches, FirstOrDefault gives a pair with a null key, which the
					// check below skips.
					KeyValuePair<string, MusicTrack> keyValuePair = songCodes.FirstOrDefault((KeyValuePair<string, MusicTrack> kvp) => kvp.Value == track);
					if (!string.IsNullOrEmpty(keyValuePair.Key))
					{
						_availableSongs.Add(keyValuePair.Key);
					}
				}
			}
		}

		public void ShowJukeBox()
		{
			RefreshAvailableSongs();
			Player.instance.DisableInput();
			// Time is frozen here, which is why PlayRoutine waits in real time.
			Time.timeScale = 0f;
			_currentPage = 0;
			base.gameObject.SetActive(value: true);
			SetLetter("A");
			SetNumber(1);
			SetSongs();
			SyncDiscs();
			if (duke)
			{
				duke.enabled = false;
			}
			// Selects the first letter button one frame after the menu is activated.
			StartCoroutine(WaitSelect());
		}

		private void Update()
		{
			// Cancel is ignored while a track change is in progress.
			if (!_trackChanging && _controller.GetButtonDown("Cancel"))
			{
				ExitJukeBox();
			}
		}

		public void ExitJukeBox()
		{
			if (duke)
			{
				duke.enabled = true;
			}
			if (Player.instance)
			{
				Player.instance.EnableInput();
			}
			Time.timeScale = 1f;
			base.gameObject.SetActive(value: false);
		}

		public void Play()
		{
			// Cancels a pending WaitSelect or an earlier PlayRoutine before acting on the new
			// code.
			StopAllCoroutines();
			string text = _currentLetter + _currentNumber;
			// D5 starts the sequence only when duke is set. Otherwise it goes to PlayRoutine,
			// finds no track, and nothing plays.
			if (text == "D5" && duke)
			{
				ExitJukeBox();
				speakEasySequence.TryStartSequence();
			}
			else
			{
				StartCoroutine(PlayRoutine(text));
			}
		}

		/// <summary>
		/// For an unknown code it skips playback but still clears the flag and re-evaluates the
		/// Play button.
		/// </summary>
		public IEnumerator PlayRoutine(string input)
		{
			_trackChanging = true;
			playButton.interactable = false;
			if (songCodes.TryGetValue(input, out var value))
			{
				MusicManager.Stop();
				AudioManager.PlayClip(discChangeSound);
				// The wait runs in real time for the length of the clip, because timeScale is 0
				// while the jukebox is open.
				yield return new WaitForSecondsRealtime(discChangeSound.length);
				MusicManager.Play(value);
				nowPlayingText.text = "NOW PLAYING:\n" + GetSongName(input);
			}
			_trackChanging = false;
			TogglePlay();
			playButton.Select();
		}

		public string GetSongName(string input)
		{
			if (songCodes.TryGetValue(input, out var value))
			{
				return value.TrackName();
			}
			return "error";
		}

		/// <summary>
		/// Pages 0 to 2 show letters A to C. At an end page, SetSongs has just made the pressed
		/// button non-interactable, so selection moves to the first letter button.
		/// </summary>
		public void NextPage()
		{
			if (_currentPage < 2)
			{
				_currentPage++;
				SetSongs();
				if (_currentPage == 2)
				{
					StartCoroutine(WaitSelect());
				}
			}
		}

		public void PrevPage()
		{
			if (_currentPage > 0)
			{
				_currentPage--;
				SetSongs();
				if (_currentPage == 0)
				{
					StartCoroutine(WaitSelect());
				}
			}
		}

		/// <summary>
		/// Buttons are matched by GameObject name against the argument as given. The sprite arrays
		/// are indexed in parallel with letterButtons.
		/// </summary>
		public void SetLetter(string letter)
		{
			_currentLetter = letter.ToUpperInvariant();
			for (int i = 0; i < letterButtons.Length; i++)
			{
				Button button = letterButtons[i];
				Image component = button.transform.GetChild(0).GetComponent<Image>();
				if (button.name == letter)
				{
					component.sprite = enabledLetters[i];
				}
				else
				{
					component.sprite = disabledLetters[i];
				}
			}
			TogglePlay();
		}

		/// <summary>
		/// Matches button names against the number's text; for example, 3 matches a button named
		/// "3".
		/// </summary>
		public void SetNumber(int number)
		{
			_currentNumber = number;
			for (int i = 0; i < numberButtons.Length; i++)
			{
				Button button = numberButtons[i];
				Image component = button.transform.GetChild(0).GetComponent<Image>();
				if (button.name == number.ToString())
				{
					component.sprite = enabledNumbers[i];
				}
				else
				{
					component.sprite = disabledNumbers[i];
				}
			}
			TogglePlay();
		}

		/// <summary>
		/// While a track is changing, it leaves the Play button as PlayRoutine set it.
		/// </summary>
		private void TogglePlay()
		{
			if (!_trackChanging)
			{
				string text = _currentLetter + _currentNumber;
				playButton.interactable = text == "D5" || _availableSongs.Contains(text);
			}
		}

		/// <summary>
		/// Slot i on the page shows the code made of the page letter and i+1. Only available codes
		/// are shown, with the code and song name on the child text.
		/// </summary>
		private void SetSongs()
		{
			prevPage.interactable = _currentPage > 0;
			nextPage.interactable = _currentPage < 2;
			for (int i = 0; i < currentPageOptions.Length; i++)
			{
				Image image = currentPageOptions[i];
				int number = i + 1;
				string letter = string.Empty;
				switch (_currentPage)
				{
				case 0:
					letter = "A";
					break;
				case 1:
					letter = "B";
					break;
				case 2:
					letter = "C";
					break;
				}
				string code = letter + number;
				bool available = _availableSongs.Contains(code);
				image.gameObject.SetActive(available);
				if (available)
				{
					image.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = code + "\n" + GetSongName(code);
				}
			}
		}

		private IEnumerator WaitSelect()
		{
			yield return null;
			letterButtons[0].Select();
		}

		/// <summary>
		/// Collected is the available count minus the 3 defaults, and total is 24 codes minus 3, so
		/// 21. For example, 5 unlocked discs give 8 available songs and "5/21 COLLECTED".
		/// </summary>
		private void SyncDiscs()
		{
			int index = 0;
			int collected = _availableSongs.Count - defaultSongs.Count;
			int total = songCodes.Count - defaultSongs.Count;
			collectedText.text = collected + "/" + total + "\nCOLLECTED";
			foreach (KeyValuePair<string, MusicTrack> songCode in songCodes)
			{
				string key = songCode.Key;
				// A new image is cloned under discGroup only when there are fewer images than
				// codes.
				if (index >= _discs.Count)
				{
					Image image = Object.Instantiate(discTemplate, discGroup.transform);
					image.name = "Disc (" + index + ")";
					_discs.Add(image);
				}
				Image disc = _discs[index];
				// Collected discs get the collected sprite and a material chosen by the first
				// letter of their code. Missing discs get the missing sprite and no material.
				if (_availableSongs.Contains(key))
				{
					disc.sprite = collectedDisc;
					switch (key.First())
					{
					case 'A':
						disc.material = discA;
						break;
					case 'B':
						disc.material = discB;
						break;
					case 'C':
						disc.material = discC;
						break;
					case 'D':
						disc.material = discD;
						break;
					case 'E':
						disc.material = discE;
						break;
					}
				}
				else
				{
					disc.sprite = missingDisc;
					disc.material = null;
				}
				index++;
			}
		}
	}
}
