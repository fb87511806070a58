/*
 * Shows a dialog box and types its text out character by character. Show layers the dialog's
 * config over the default style and, when activeNPC is set, over the NPC's style. It then picks
 * the speech or info panel and its screen edge, may pause the game, and hands the text to SetText.
 * SetText upper-cases the text, colours known terms and fills in control names before the TypeText
 * coroutine reveals it, pausing at punctuation and playing speech sounds. TypeText then shows
 * player options or continue arrows and waits for Submit, and Hide closes the box after two
 * frames.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Rewired;

namespace Selmenex.UI
{
    public class DialogPanel : MonoBehaviour
    {
        public DialogConfig defaultDialogueStyle;

        public GameObject infoPanel;
        public Text infoText;

        public GameObject itemPanel;
        public Image itemImage;

        public GameObject speechPanel;
        public Image speechImage;

        public Image[] continueArrows;

        public Text speechText;
        
        public AudioSource audioSource;

        /// <summary>
        /// True once TypeText has finished revealing the text, or once the panel is disabled; Show
        /// sets it false again.
        /// </summary>
        public bool IsFinished
        {
            get { return !_typing; }
        }
        
        /// <summary>
        /// showing stays true from Show until Hide starts; the other two flags describe the
        /// character TypeText revealed last.
        /// </summary>
        public bool showing, lastCharShownIsSpoken, lastCharShownIsSentenceBreak;
        
        private Text _displayText;

        private DialogConfig _currentConfig;

        public DialogOptionsPanel optionsPanel;

        /// <summary>
        /// Pause lengths in seconds after a comma, a sentence break, and a colon or semicolon;
        /// holding Submit cuts each to a fifth.
        /// </summary>
        private float _commaPause = 0.25f;
        private float _punctuationPause = 0.5f;
        private float _colonPause = 0.5f;

        private bool _typing;
        private string _textToType;

        private Dictionary<int, string> _richTextTags = new Dictionary<int, string>();
        private bool _justPaused;

        public Sprite testItemSprite;
        public Sprite testCharSprite;
        
        /// <summary>
        /// Set by the caller before Show so the dialog speaks as an NPC; Hide clears it, so a later
        /// Show without it uses the info panel.
        /// </summary>
        public NPC activeNPC;
        private DialogConfig activeDialog;

        private List<DialogOption> _playerOptions;

        private Rewired.Player _controller;

        private bool _pause;

        private DialogPosition _dialogPosition;

        /// <summary>
        /// Hex colours written into COLOR tags; they are the keys of SpecialTermColors and the
        /// targets of ReplaceColorTags.
        /// </summary>
        public const string blue = "#6666FFFF";
        public const string red = "#ff4b45";
        public const string green = "#4dd132";
        public const string orange = "#ff9500";
        public const string yellow = "#eded1c";

        private void Awake()
        {
            // The system player is used for controller lookups and the Submit button, so Awake
            // must run before Show.
            _controller = ReInput.players.GetSystemPlayer();
        }

        /// <summary>
        /// Fields of prioritizedConfig win unless they hold their "unset" value (null or empty
        /// sounds, zero speed, zero position, null or empty text), in which case baseConfig's value
        /// is used. A copy of prioritizedConfig is returned; neither config is changed.
        /// </summary>
        private DialogConfig OverrideConfig(DialogConfig baseConfig, DialogConfig prioritizedConfig)
        {
            DialogConfig updatedConfig = prioritizedConfig.Copy();
            updatedConfig.speechSounds = updatedConfig.speechSounds == null || updatedConfig.speechSounds.Length == 0 ? baseConfig.speechSounds : updatedConfig.speechSounds;
            updatedConfig.typeSpeed = updatedConfig.typeSpeed == 0 ? baseConfig.typeSpeed : updatedConfig.typeSpeed;
            updatedConfig.speechStyle = updatedConfig.speechStyle == 0 ? updatedConfig.speechStyle : updatedConfig.speechStyle;
            updatedConfig.position = prioritizedConfig.position == 0 ? baseConfig.position : updatedConfig.position;
            updatedConfig.text = string.IsNullOrEmpty(updatedConfig.text) ? baseConfig.text : updatedConfig.text;
            return updatedConfig;
        }

        public void Show(DialogConfig dialog)
        {
            // Arrows left from a previous dialog stay hidden until this text finishes typing.
            gameObject.SetActive(true);
            HideArrow();

            // OverrideConfig returns copies, so later writes to _currentConfig, such as the
            // typeSpeed clamp below, change neither the dialog nor a style.
            _currentConfig = defaultDialogueStyle;
            GameObject activePanel = null;
            
            Player.instance.OnDialogueStart();
            // Transforms averaged for DialogPosition.Automatic: the player, plus the NPC when one
            // speaks.
            List<Transform> _t = new List<Transform>() { Player.instance.transform };
            
            if (activeNPC != null) 
            {
                // The portrait is taken from the NPC's sprite array, indexed by the emotion's enum
                // value, so that array must cover every emotion used.
                speechImage.sprite = activeNPC.dialogueSprites[(int)dialog.emotion];
                activeNPC.SetEmotion(dialog.emotion);
                if (activeNPC.dialogueStyle != null) 
                {
                    _currentConfig = OverrideConfig(_currentConfig, activeNPC.dialogueStyle);
                    // A style typeSpeed of exactly 2 is turned into 1 and logged with the NPC
                    // name; the same happens further down for dialogs without an NPC.
                    if (_currentConfig.typeSpeed == 2)
                    {
                        _currentConfig.typeSpeed = 1;
                        Debug.Log("UPDATE THIS DIALOG!!! " + activeNPC.name);
                    }
                }
                _t.Add(activeNPC.transform);
                _displayText = speechText;
                activePanel = speechPanel;
            }
            else 
            {
                _displayText = infoText;
                activePanel = infoPanel;
            }
            
            // The dialog's own fields are applied last, so precedence runs dialog, then NPC style,
            // then default style.
            _currentConfig = OverrideConfig(_currentConfig, dialog);
            
            // Each transform counts at y + 0.5; if their mean is above the camera, the box goes to
            // the bottom, otherwise to the top. Example: a player at 3 and an NPC at 5 give (3.5 +
            // 5.5) / 2 = 4.5, so a camera at 2 puts the box at the bottom.
            if (_currentConfig.position == DialogPosition.Automatic)
            {
                float y = 0;
                foreach (Transform t in _t)
                    y += t.position.y + 0.5f;

                y /= _t.Count;
                float cameraY = TargetCamera.instance.transform.position.y;
                _currentConfig.position = (y > cameraY) ? DialogPosition.Bottom : DialogPosition.Top;
            }
             
            // Anchor y 0 pins the panel to the bottom edge and 1 to the top; a zero
            // anchoredPosition puts it right on that anchor.
            float anchor = _currentConfig.position == DialogPosition.Bottom ? 0 : 1;
            
            RectTransform rt = activePanel.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, anchor);
            rt.anchorMax = new Vector2(0.5f, anchor);
            rt.anchoredPosition = Vector2.zero;

            activePanel.SetActive(true);

            if (activeNPC == null && _currentConfig.typeSpeed == 2)
            {
                _currentConfig.typeSpeed = 1;
                Debug.Log("UPDATE THIS DIALOG!!!");
            }
            
            _displayText.text = "";
            // The options panel goes to the same edge as the box.
            _dialogPosition = _currentConfig.position;
            
            itemImage.sprite = dialog.itemSprite;
            // The Sprite converts to bool through Unity's object test, so the item panel shows
            // only when a sprite is set.
            itemPanel.SetActive(dialog.itemSprite);

            // An empty options list counts as none, so TypeText shows the continue arrows instead.
            _playerOptions = (dialog.playerOptions != null && dialog.playerOptions.Count > 0) ? dialog.playerOptions : null;

            _pause = dialog.pauseGame;
            // With time frozen, TypeText still runs because it waits in real time.
            if (_pause)
                Time.timeScale = 0;

            showing = true;
            _typing = true;

            if (dialog.onShow != null)
                dialog.onShow.Invoke();

            if (dialog.playOnShow != null)
                MusicManager.InterruptOneShot(dialog.playOnShow);

            // Stored so Hide can fire this dialog's onDismiss.
            activeDialog = dialog;
            // Typing uses the merged text, so when the dialog's own text is empty, the NPC style's
            // or default text fills in.
            SetText(_currentConfig.text);
        }

        /// <summary>
        /// Wraps known names and places in colour tags, working in upper case throughout. Each term
        /// is matched at its first occurrence only, is skipped if the nearest '&lt;' before it
        /// opens a COLOR tag, and must have a separator or a string end on both sides. For example,
        /// "SELMENEX" in "CARLOS" is not coloured.
        /// </summary>
        private string ApplyFancyColors(string input)
        {
            string output = input.ToUpper();
            
            foreach (KeyValuePair<string, List<string>> colorLists in SpecialTermColors)
            {
                foreach (string term in colorLists.Value)
                {
                    if (output.Contains(term.ToUpper()))
                    {
                        int index = output.IndexOf(term.ToUpper());
                        // The text before the match shows whether the match already sits inside a
                        // COLOR tag. Terms listed earlier therefore shield later ones: once "Dr.
                        // James Kent" is wrapped, the first "KENT" follows "<COLOR=#FF4B45>", so
                        // "Kent" is skipped.
                        string before = output.Substring(0, index).ToUpper();
                        int openColorTagIndex = before.LastIndexOf('<');
                        if (openColorTagIndex != -1 && before.Substring(openColorTagIndex).StartsWith("<COLOR"))
                            continue;

                        // These reads are clamped to the string. At index 0, or when the term ends
                        // the string, they fall on the term itself, and the two checks below allow
                        // for that.
                        char c = output.ElementAt(Mathf.Max(0, index - 1));
                        char after = output.ElementAt(Mathf.Min(output.Length - 1, index + term.Length));
                        string charsBeforeAndAfter = ".,?!<>()[]:; '\"“”…";

                        if (index != 0 && !charsBeforeAndAfter.Contains(c))
                            continue;

                        // before.Length equals index, so the first test is false only when the
                        // term ends the string.
                        if(output.Length != before.Length + term.Length && !charsBeforeAndAfter.Contains(after))
                            continue;

                        // The closing tag goes in first so that index still points at the term's
                        // start for the opening tag.
                        output = output.Insert(index + term.Length, "</COLOR>");
                        output = output.Insert(index, $"<COLOR={colorLists.Key.ToUpper()}>");
                    }
                }
            }
            
            // Colour names typed into the text as COLOR tags are turned into hex here.
            return ReplaceColorTags(output);
        }

        /// <summary>
        /// Replaces [JUMP], [FIRE], [SELECT], [NEXTWEAPON] and [PREVWEAPON] with the upper-cased
        /// name of the first button bound to that action on the last active controller.
        /// Placeholders must be upper case, which SetText ensures.
        /// </summary>
        private string ApplyControlNames(string input)
        {
            if(input.Contains('['))
            {
                // Any exception is logged; replacements made before it stay, and later
                // placeholders are left as typed.
                try
                {
                    Controller lastActiveController = _controller.controllers.GetLastActiveController();

                    if(input.Contains("[JUMP]"))
                    {
                        InputAction jumpAction = ReInput.mapping.GetAction("Jump");
                        ActionElementMap jumpMap = _controller.controllers.maps.GetFirstButtonMapWithAction(lastActiveController, jumpAction.id);
                        input = input.Replace("[JUMP]", jumpMap.elementIdentifierName.ToUpperInvariant());
                    }
                    if (input.Contains("[FIRE]"))
                    {
                        InputAction fireAction = ReInput.mapping.GetAction("Fire");
                        ActionElementMap fireMap = _controller.controllers.maps.GetFirstButtonMapWithAction(lastActiveController, fireAction.id);
                        input = input.Replace("[FIRE]", fireMap.elementIdentifierName.ToUpperInvariant());
                    }
                    if (input.Contains("[SELECT]"))
                    {
                        InputAction selectAction = ReInput.mapping.GetAction("Select");
                        ActionElementMap selectMap = _controller.controllers.maps.GetFirstButtonMapWithAction(lastActiveController, selectAction.id);
                        input = input.Replace("[SELECT]", selectMap.elementIdentifierName.ToUpperInvariant());
                    }
                    if (input.Contains("[NEXTWEAPON]"))
                    {
                        InputAction nextAction = ReInput.mapping.GetAction("NextWeapon");
                        ActionElementMap nextMap = _controller.controllers.maps.GetFirstButtonMapWithAction(lastActiveController, nextAction.id);
                        input = input.Replace("[NEXTWEAPON]", nextMap.elementIdentifierName.ToUpperInvariant());
                    }
                    if (input.Contains("[PREVWEAPON]"))
                    {
                        InputAction prevAction = ReInput.mapping.GetAction("PrevWeapon");
                        ActionElementMap prevMap = _controller.controllers.maps.GetFirstButtonMapWithAction(lastActiveController, prevAction.id);
                        input = input.Replace("[PREVWEAPON]", prevMap.elementIdentifierName.ToUpperInvariant());
                    }
                }
                catch(Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
            

            return input;
        }
        
        /// <summary>
        /// Text ending in one of these, ignoring case, does not count as a sentence break in
        /// TypeText.
        /// </summary>
        public static List<string> Abbreviations = new List<string> {"DR.", "MR.", "MRS.", "SR.", "JR."};
        /// <summary>
        /// Terms coloured by ApplyFancyColors, keyed by hex colour. Matching is done in upper case,
        /// so entries that differ only in case match the same text, and within a list earlier terms
        /// are tried first.
        /// </summary>
        public static Dictionary<string, List<string>> SpecialTermColors = new Dictionary<string, List<string>>
        {
            {
                orange, new List<string>
                {
                    "C.A.R.L.",
                    "SELMENEX",
                    "M.A.D.A.M.",
                    "S.A.R.G.E.",
                    "A.A.R.O.N.",
                    "W.E.N.D.I.",
                    "H.A.L.",
                    "D.O.U.G.",
                    "B.L.E.E.M.",
                    "B.O.B.",
                    "P.H.I.L.",
                    "S.O.Ph.I",
                    "A.R.P.A.",
                    "D.U.K.E.",
                    "B.A.R.T.",
                    "H.A.R.V.",
                    "DOC",
                    "C.R.A.I.G.",
                    "F.L.I.P."

                }
            },
            {
                blue, new List<string>
                {
                    "D.U.M.P.",
                    "hub",
                    "Factory Floor",
                    "Training Grounds",
                    "Repair Bay",
                    "Research and Development",
                    "Research & Development",
                    "R&D",
                    "Offices",
                    "Kent's Lair",
                    "Inner Sanctum"
                }
            },
            {
                red, new List<string>
                {
                    "Dr. James Kent",
                    "Dr. Kent",
                    "James",
                    "Kent",
                    "K.I.L.L.Corp",
                    "C.H.U.C.K.",
                    "B.I.G.G.S.",
                    "C.H.A.R.L.O.T.T.E.",
                    "G.A.M.M.A.",
                    "H.E.R.B.",
                    "K.E.N.T.",
                    "HERB",
                    "Herb",
                    "herb"
                }
            },
            {
                green, new List<string>()
                {
                    "armory",
                    "robobar",
                    "workshop",
                    "speakeasy",
                    "outside"
                }
            },
            {
                yellow, new List<string>
                {
                    "Herman Brent",
                    "Herman",
                    "Brent",
                    "Doug",
                    "Fenrorel",
                    "Developers",
                    "Orwin",
                    "Tobiah",
                    "BUDDYBOT™",            
                }
                
            }
        };

        /// <summary>
        /// Upper-cases the whole input and swaps the five colour names after "&lt;COLOR=" for their
        /// hex values; for example, "&lt;color=red&gt;" becomes "&lt;COLOR=#ff4b45&gt;".
        /// </summary>
        private string ReplaceColorTags(string input)
        {
            string output = input.ToUpper();
            string openColorTag = "<COLOR=";
            if (output.Contains(openColorTag + "BLUE"))
                output = output.Replace(openColorTag + "BLUE", openColorTag + blue);
            if (output.Contains(openColorTag + "RED"))
                output = output.Replace(openColorTag + "RED", openColorTag + red);
            if (output.Contains(openColorTag + "ORANGE"))
                output = output.Replace(openColorTag + "ORANGE", openColorTag + orange);
            if (output.Contains(openColorTag + "GREEN"))
                output = output.Replace(openColorTag + "GREEN", openColorTag + green);
            if (output.Contains(openColorTag + "YELLOW"))
                output = output.Replace(openColorTag + "YELLOW", openColorTag + yellow);
            return output;
        }

        private List<string> GetClosingTags(string input)
        {
            List<string> tags = new List<string>();

            bool hasStart = input.Contains('<');
            bool hasEnd = input.Contains('>');
            bool isEndFirst = hasEnd && !hasStart || hasStart && hasEnd && input.IndexOf('>') < input.IndexOf('<');
            // After splitting on '<' and '>', tag contents and plain text alternate, and this flag
            // says which one comes first. Empty pieces are kept, so two tags in a row keep this
            // alternation.
            bool isStartFirst = isEndFirst;
            
            string[] split = input.ToUpper().Split(new [] { '<', '>' });

            int colorTags = 0;
            int sizeTags = 0;
            int iTags = 0;
            int bTags = 0;

            for (int i = 0; i < split.Length; i++)
            {
                bool isStartTag = (i % 2 == 0) == isStartFirst;
                if (!isStartTag)
                    continue;
                
                string s = split[i];
                
                tags.Add(s);

                if (s.Contains('/'))
                {
                    if (s.Contains("COLOR"))
                        colorTags--;
                    else if (s.Contains("SIZE"))
                        sizeTags--;
                    else if (s == "/I")
                        iTags--;
                    else if (s == "/B")
                        bTags--;
                }
                else
                {
                    if (s.Contains("COLOR"))
                        colorTags++;
                    else if (s.Contains("SIZE"))
                        sizeTags++;
                    else if (s == "I")
                        iTags++;
                    else if (s == "B")
                        bTags++;
                }
            }
            
            List<string> closingTags = new List<string>();

            int totalTags = colorTags + sizeTags + iTags + bTags;

            if (totalTags > 0)
            {
                for (int i = 0; i < colorTags; i++)
                    closingTags.Add("</COLOR>");
                for (int i = 0; i < sizeTags; i++)
                    closingTags.Add("</SIZE>");
                for (int i = 0; i < iTags; i++)
                    closingTags.Add("</I>");
                for (int i = 0; i < bTags; i++)
                    closingTags.Add("</B>");
            }
            
            return closingTags;
        }

        /// <summary>
        /// True when input ends with any entry of Abbreviations, ignoring case; for example, "ASK
        /// DR." gives true.
        /// </summary>
        private bool CheckForCommonAbbreviations(string input)
        {
            foreach (string abbr in Abbreviations)
            {
                if (input.Length < abbr.Length)
                    continue;
                if (input.ToUpper().EndsWith(abbr.ToUpper()))
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Drops everything inside angle brackets and keeps the text between, using the same
        /// alternation as GetClosingTags: "A&lt;B&gt;C" gives "AC". Case is kept.
        /// </summary>
        private string RemoveRichTextTags(string input)
        {
            string result = "";
            
            bool hasStart = input.Contains('<');
            bool hasEnd = input.Contains('>');
            bool isEndFirst = hasEnd && !hasStart || hasStart && hasEnd && input.IndexOf('>') < input.IndexOf('<');
            bool isStartFirst = isEndFirst;
            
            string[] split = input.Split(new [] { '<', '>' });
            
            for (int i = 0; i < split.Length; i++)
            {
                bool isStartTag = (i % 2 == 0) == isStartFirst;
                if (isStartTag)
                    continue;
                
                result += split[i];
            }
            
            return result;
        }
        
        /// <summary>
        /// Plays a random clip from the merged speechSounds, which needs at least one clip. Pitch
        /// varies by up to 0.1 either way only when the array is not the default style's;
        /// OverrideConfig passes that array on by reference, so this is a reference test.
        /// </summary>
        private void PlayTypingSound()
        {
            audioSource.Stop();
            audioSource.clip = _currentConfig.speechSounds[UnityEngine.Random.Range(0, _currentConfig.speechSounds.Length)];
            audioSource.pitch = 1;
            if(_currentConfig.speechSounds != defaultDialogueStyle.speechSounds)
                audioSource.pitch = 1 + UnityEngine.Random.Range(-0.1f, 0.1f);
            audioSource.Play();
        }

        /// <summary>
        /// Needs _displayText, which Show sets.
        /// </summary>
        public void ClearText()
        {
            _displayText.text = string.Empty;
        }

        /// <summary>
        /// Stopping all coroutines ends any TypeText still typing or waiting for Submit.
        /// Upper-casing comes before colouring and control names because both match upper-case
        /// text.
        /// </summary>
        public void SetText(string newText)
        {
            StopAllCoroutines();
            _textToType = ApplyFancyColors(newText.ToUpper());
            _textToType = ApplyControlNames(_textToType);
            StartTypeText();
        }

        private void StartTypeText()
        {
            StartCoroutine(TypeText());
        }

        /// <summary>
        /// Reveals _textToType one step at a time, waiting in real time so it runs while timeScale
        /// is 0, then shows options or arrows and waits for Submit while showing stays true.
        /// </summary>
        IEnumerator TypeText()
        {
            _typing = true;

            char[] cs = _textToType.ToCharArray();
            // typeSpeed 1 gives 1/30 s per character and 2 gives 1/60 s; typeSpeed must be above
            // zero.
            float charDelayTime = 1f / (_currentConfig.typeSpeed * 30);
            string toReveal = string.Empty;
            
            // Characters that don't count as spoken, so revealing them plays no sound.
            string wordSeperators = " ?!:.-;…()[]<>\n\r";
            string sentenceBreaks = "?!.…";
            
            for (int i = 0; i < cs.Length; i++)
            {
                // A tag is revealed whole: i moves to just past the next '>'.
                if (cs[i] == '<')
                {
                    while (i < 1 || cs[i - 1] != '>')
                    {
                        i++;
                    }
                }

                // The shown part keeps its tags, while the rest loses them so it can sit inside
                // one transparent COLOR span. Closing tags for anything left open in the shown
                // part go at i, so that formatting ends before the hidden text. The whole text is
                // laid out from the start, so words don't move as they appear.
                toReveal = _textToType.Substring(0, i) + RemoveRichTextTags(_textToType.Substring(i));
                char c = toReveal[Mathf.Min(i, toReveal.Length - 1)];
                List<string> closingTags = GetClosingTags(toReveal);
                int offset = 0;
                foreach (string s in closingTags)
                {
                    toReveal = toReveal.Insert(i + offset, s);
                    offset += s.Length;
                }

                toReveal = toReveal.Insert(i + offset, "<color=#00000000>");
                toReveal = toReveal.Insert(toReveal.Length, "</color>");

                _displayText.text = toReveal;

                // True when the character just revealed, cs[i - 1], is not a separator.
                lastCharShownIsSpoken = i > 0 && !wordSeperators.Contains(cs[i - 1]);
                // A break is a space after ?, !, . or … whose third character back is not '.', or
                // a newline, unless the shown text ends in an abbreviation. The '.' test skips
                // dotted names such as "C.A.R.L. ". In "HI DR. KENT", the space after "DR." passes
                // the first tests, but the shown text ends in "DR.", so it is no break.
                lastCharShownIsSentenceBreak = i >= 3 && i < cs.Length && ((cs[i] == ' ' && sentenceBreaks.Contains(cs[i - 1]) && cs[i - 3] != '.') || cs[i] == '\n') && !CheckForCommonAbbreviations(RemoveRichTextTags(toReveal.Substring(0, i)));

                if (lastCharShownIsSpoken)
                    PlayTypingSound();
                
                // Holding Submit cuts every wait to a fifth, but only when the dialog can be
                // dismissed.
                float speedMultiplier = _controller.GetButton("Submit") && _currentConfig.allowDismissal ? 0.2f : 1f;

                // Only one pause in a row: _justPaused blocks the next pause until a normal step
                // reveals a spoken character. In "WAIT, NO", revealing the comma brings a 0.25 s
                // pause, revealing the space keeps the flag, and revealing N clears it.
                if (!_justPaused && i > 0 && ":;".Contains(cs[i - 1]))
                {
                    _justPaused = true;
                    yield return new WaitForSecondsRealtime(_colonPause * speedMultiplier);
                }
                else if (!_justPaused && i > 0 && cs[i - 1] == ',')
                {
                    _justPaused = true;
                    yield return new WaitForSecondsRealtime(_commaPause * speedMultiplier);
                }
                else if (!_justPaused && i > 2 && lastCharShownIsSentenceBreak)
                {
                    _justPaused = true;
                    yield return new WaitForSecondsRealtime(_punctuationPause * speedMultiplier);
                }
                else
                {
                    if (lastCharShownIsSpoken && _justPaused)
                        _justPaused = false;
                    yield return new WaitForSecondsRealtime(charDelayTime * speedMultiplier);
                }
            }

            // The full text, tags included, replaces the transparent-span version.
            _displayText.text = _textToType;
            _typing = false;
            
            // Options open once, at the box's edge, and are then dropped. Without options, a
            // dismissable dialog shows the continue arrows, which needs continueArrows to hold at
            // least one entry.
            if (_playerOptions != null)
            {
                if (!optionsPanel.gameObject.activeSelf)
                {
                    optionsPanel.Show(_playerOptions, _dialogPosition);
                    _playerOptions = null;
                }
            }
            else if (!optionsPanel.isActiveAndEnabled && _currentConfig.allowDismissal && !continueArrows[0].gameObject.activeSelf)
            {
                ShowArrow();
            }

            // Runs until Hide clears showing. Submit starts Hide, which clears showing at once, so
            // this loop ends on the next frame. A dialog with allowDismissal false waits for
            // ForceHide or a new SetText.
            while (showing)
            {
                if (_currentConfig.allowDismissal && _controller.GetButtonDown("Submit"))
                {
                    StartCoroutine(Hide());
                }
                yield return null;
            }
        }

        /// <summary>
        /// Marks typing as ended whenever the panel is disabled, so IsFinished doesn't stay false.
        /// </summary>
        private void OnDisable()
        {
            _typing = false;
        }

        /// <summary>
        /// Hides the box regardless of allowDismissal.
        /// </summary>
        public void ForceHide()
        {
            StartCoroutine(Hide());
        }

        /// <summary>
        /// onDismiss is read before the waits and fired after two end-of-frame waits. If anything
        /// calls Show in that time, showing is true again and the panels, NPC and timeScale are
        /// left to the new dialog. timeScale goes back to 1 only when the dismissed dialog paused
        /// the game.
        /// </summary>
        public IEnumerator Hide()
        {
            showing = false;
            lastCharShownIsSentenceBreak = false;
            
            UnityEvent onDismiss = null;
            if (activeDialog != null)
                onDismiss = activeDialog.onDismiss;

            // The NPC hears of the dismissal at once, before onDismiss fires.
            if (activeNPC)
                activeNPC.OnSpeechDismissed();
            
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            
            if (onDismiss != null)
                onDismiss.Invoke();

            if (!showing)
            {
                if(_pause)
                    Time.timeScale = 1;

                activeNPC = null;
                speechPanel.SetActive(false);
                infoPanel.SetActive(false);
                itemPanel.SetActive(false);
            }
        }

        private void ShowArrow()
        {
            for (int i = 0; i < continueArrows.Length; i++)
            {
                continueArrows[i].gameObject.SetActive(true);
            }
        }

        private void HideArrow()
        {
            for (int i = 0; i < continueArrows.Length; i++)
            {
                continueArrows[i].gameObject.SetActive(false);
            }
        }
    }
}
