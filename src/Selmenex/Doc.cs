/*
 * Runs an upgrade-shop NPC that offers module installs in a dialogue menu. Awake builds a menu
 * option and a generated two-button confirm sequence for each upgrade. StartDialogue rebuilds the
 * menu from the active save slot every time it opens, and SetupOption sets each entry's lock
 * state, price and text from the blueprint and scrap counts. Choosing Buy runs one of the install
 * methods, which set a flag on the save slot, save, sync the player and reuse the shared success
 * sequence with new text and a sound. _currentBlueprints is shared state: it must be refreshed
 * from the slot before SetupOption reads it, as StartDialogue and ContinueDialogueIfModules do.
 */
using UnityEngine;
using Selmenex.UI;
using Selmenex.Utilities;
using UnityEngine.SceneManagement;

namespace Selmenex
{
    /// <summary>
    /// Derives from NPC; StartDialogue is overridden so the module menu is rebuilt before the base
    /// dialogue starts.
    /// </summary>
    public class Doc : NPC
    {
        /// <summary>
        /// The menu whose first message receives the option list. Its parent transform also hosts
        /// each generated confirm sequence, and every No Thanks button returns to it.
        /// </summary>
        [Header("Module Upgrade Options")]
        public DialogueSequence moduleOptionsSequence;
        /// <summary>
        /// Started by a Buy button's onFail listener.
        /// </summary>
        public DialogueSequence notEnoughScrap;
        /// <summary>
        /// Started when a locked menu entry or a locked Buy button is chosen.
        /// </summary>
        public DialogueSequence notEnoughBlueprints;
        /// <summary>
        /// Appended last to the menu, and only when at least one other entry is listed.
        /// </summary>
        public DialogOption nevermindOption;
        /// <summary>
        /// Shared by every install method; each one rewrites the text of its first message before
        /// starting it.
        /// </summary>
        public DialogueSequence success;
        public AudioClip onSuccessClip;

        /// <summary>
        /// Free entry for installing pending health modules; it has no confirm step, and its text
        /// is set in StartDialogue.
        /// </summary>
        DialogOption _healthModulesOpiton;

        /// <summary>
        /// Each upgrade has a menu option and a confirm sequence: the option's onChosen opens the
        /// confirm, and its onLocked opens notEnoughBlueprints.
        /// </summary>
        DialogOption _chipLocatorOption;
        DialogueSequence _chipLocatorConfirm;
        DialogOption _reinforcedChassisOption;
        DialogueSequence _reinforcedChassisConfirm;
        DialogOption _doubleJumpOption;
        DialogueSequence _doubleJumpConfirm;
        DialogOption _groundPoundOption;
        DialogueSequence _groundPoundConfirm;
        DialogOption _sideDashOption;
        DialogueSequence _sideDashConfirm;

        /// <summary>
        /// Rich-text color tag used for the blueprint-unlock note on locked entries; it is closed
        /// with a literal &lt;/color&gt;.
        /// </summary>
        const string bColor = "<color=#dcc200ff>";
        public const int maxLevel = 3;
        /// <summary>
        /// Blueprint count copied from the save slot. SetupOption compares it with each upgrade's
        /// threshold, so it must be refreshed before that.
        /// </summary>
        int _currentBlueprints;

        /// <summary>
        /// Scrap prices; the matching blueprint thresholds (1 to 5) are passed as literals in
        /// StartDialogue.
        /// </summary>
        public const int chipLocatorCost = 200;
        public const int reinforcedChassisCost = 300;
        public const int powerPoundCost = 400;
        public const int turboDashCost = 500;
        public const int tripleJumpCost = 600;

        protected override void Awake()
        {
            base.Awake();
            
            // The health option only gets an onChosen listener, so choosing it installs at once
            // without confirmation.
            _healthModulesOpiton = new DialogOption();
            _healthModulesOpiton.onChosen.AddListener(InstallHealthModules);

            // --- Map Option ---
            string explanation = "After the Tech Unit Locator is installed, you'll be able to press [SELECT] to scan the map for Tech Units";
            // SetUpConfirm needs moduleOptionsSequence, notEnoughScrap and notEnoughBlueprints
            // assigned, since it wires their TryStartSequence into the generated buttons. The
            // confirm sequences are built once here, and SetupOption then edits their Buy buttons
            // in place each time the menu opens.
            _chipLocatorConfirm = SetUpConfirm("ChipLocatorConfirm", explanation, InstallLocator);
            _chipLocatorOption = new DialogOption();
            _chipLocatorOption.onChosen.AddListener(_chipLocatorConfirm.TryStartSequence);
            _chipLocatorOption.onLocked.AddListener(notEnoughBlueprints.TryStartSequence);

            // --- Health Option ---
            explanation = "After the reinforced chassis is installed, incoming damage will be halved!";
            _reinforcedChassisConfirm = SetUpConfirm("ReinforcedChassisConfirm", explanation, UpgradeChassis);
            _reinforcedChassisOption = new DialogOption();
            _reinforcedChassisOption.onChosen.AddListener(_reinforcedChassisConfirm.TryStartSequence);
            _reinforcedChassisOption.onLocked.AddListener(notEnoughBlueprints.TryStartSequence);

            // --- Double Jump Option ---
            explanation = "After this module is installed you'll be able to triple jump!";
            _doubleJumpConfirm = SetUpConfirm("DoubleJumpConfirm", explanation, UpgradeDoubleJump);
            _doubleJumpOption = new DialogOption();
            _doubleJumpOption.onChosen.AddListener(_doubleJumpConfirm.TryStartSequence);
            _doubleJumpOption.onLocked.AddListener(notEnoughBlueprints.TryStartSequence);

            // --- Ground Pound Option ---
            explanation = "After this module is installed, your ground pound will unleash a devastating wave!";
            _groundPoundConfirm = SetUpConfirm("GroundPoundConfirm", explanation, UpgradeGroundPound);
            _groundPoundOption = new DialogOption();
            _groundPoundOption.onChosen.AddListener(_groundPoundConfirm.TryStartSequence);
            _groundPoundOption.onLocked.AddListener(notEnoughBlueprints.TryStartSequence);

            // --- Side Dash Option ---
            explanation = "After this module is installed, your side dash will deal damage and render you invincible!";
            _sideDashConfirm = SetUpConfirm("GroundPoundConfirm", explanation, UpgradeSideDash);
            _sideDashOption = new DialogOption();
            _sideDashOption.onChosen.AddListener(_sideDashConfirm.TryStartSequence);
            _sideDashOption.onLocked.AddListener(notEnoughBlueprints.TryStartSequence);
        }

        /// <summary>
        /// Creates a new GameObject holding a one-message DialogueSequence with Buy and No Thanks
        /// options, placed at the origin under the menu sequence's parent. Buy runs onChosen,
        /// starts notEnoughScrap on fail, or starts notEnoughBlueprints when locked; No Thanks
        /// reopens the menu. Buy must stay at index 0 because SetupOption edits playerOptions[0].
        /// Any exception is logged and null is returned.
        /// </summary>
        public DialogueSequence SetUpConfirm(string name, string explanation, UnityEngine.Events.UnityAction onChosen)
        {
            try
            {
                GameObject o = new GameObject(name);
                DialogueSequence seq = o.AddComponent<DialogueSequence>();
                o.transform.parent = moduleOptionsSequence.transform.parent;
                o.transform.localPosition = Vector3.zero;

                DialogConfig dialog = new DialogConfig();
                dialog.position = DialogPosition.Top;
                dialog.text = explanation;

                DialogOption opt1 = new DialogOption();
                opt1.text = "Buy";
                opt1.onChosen.AddListener(onChosen);
                opt1.onFail.AddListener(notEnoughScrap.TryStartSequence);
                opt1.onLocked.AddListener(notEnoughBlueprints.TryStartSequence);

                DialogOption opt2 = new DialogOption();
                opt2.text = "No Thanks";
                opt2.onChosen.AddListener(moduleOptionsSequence.TryStartSequence);

                dialog.playerOptions = new System.Collections.Generic.List<DialogOption>
                {
                    opt1,
                    opt2
                };

                seq.messages = new DialogConfig[] { dialog };
                return seq;
            } catch(System.Exception e)
            {
                Debug.LogError(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the menu only when a save slot is active, then always starts the dialogue
        /// through the base class. Entries are added in a fixed order: free health modules,
        /// locator, chassis, power pound, turbo dash, triple jump, then Nevermind. The last three
        /// upgrades appear only once the matching ability is allowed and not yet upgraded.
        /// </summary>
        public override void StartDialogue(bool ignoreSwitcher = false)
        {
            var activeSlot = SaveGameManager.activeSlot;
            if (activeSlot != null)
            {
                System.Collections.Generic.List<DialogOption> list = new System.Collections.Generic.List<DialogOption>();

                int unins = SaveGameManager.activeSlot.healthModulesAvailable;
                // Refreshed here before the SetupOption calls below read it.
                _currentBlueprints = SaveGameManager.activeSlot.blueprintsAvailable;
                // Example: 3 pending modules give the entry 'Install 3 health modules (Free)'.
                if(unins > 0)
                {
                    _healthModulesOpiton.text = "Install " + unins + " health modules (Free)";
                    list.Add(_healthModulesOpiton);
                }

                // - Map ---
                if(!activeSlot.chipLocator)
                {
                    list.Add(SetupOption(_chipLocatorOption, _chipLocatorConfirm, "Tech Unit Locator", chipLocatorCost, 1));
                }

                // --- Health Upgrade ---
                if (!activeSlot.reinforcedChassis)
                {
                    list.Add(SetupOption(_reinforcedChassisOption, _reinforcedChassisConfirm, "Reinforced Chassis", reinforcedChassisCost, 2));
                }

                // --- Ground Pound Upgrade ---
                if (activeSlot.allowGroundPound && !activeSlot.groundPoundUpgraded)
                {
                    list.Add(SetupOption(_groundPoundOption, _groundPoundConfirm, "Power Pound", powerPoundCost, 3));
                }

                // --- Side Dash Upgrade ---
                if (activeSlot.allowSideDash && !activeSlot.sideDashUpgraded)
                {
                    list.Add(SetupOption(_sideDashOption, _sideDashConfirm, "Turbo Dash", turboDashCost, 4));
                }

                // --- Double Jump Upgrade ---
                if (activeSlot.allowDoubleJump && !activeSlot.doubleJumpUpgraded)
                {
                    list.Add(SetupOption(_doubleJumpOption, _doubleJumpConfirm, "Triple Jump", tripleJumpCost, 5));
                }

                DialogConfig dialog = moduleOptionsSequence.messages[0];
                // When nothing is listed, the options are cleared and the message text is
                // replaced, so the dialogue shows only the apology.
                if (list.Count > 0)
                {
                    list.Add(nevermindOption);
                    dialog.playerOptions = list;
                } else
                {
                    dialog.playerOptions = null;
                    dialog.text = "Sorry, C.A.R.L.! It looks like you don't have anything I can install at the moment.";
                }
                // The edited config is written back as a new one-element array, so the change
                // holds whether DialogConfig is copied or shared.
                moduleOptionsSequence.messages = new DialogConfig[] { dialog };
            }
            base.StartDialogue(ignoreSwitcher);
        }

        /// <summary>
        /// Sets an upgrade entry's lock state and text, and gives its confirm's Buy button the same
        /// lock and the cost. The entry is locked while _currentBlueprints is below bpNeeded.
        /// Example: with 2 blueprints, Power Pound (needs 3) is locked and reads 'Power Pound
        /// (Unlocks at 3 Blueprints)'. With 3 blueprints and 250 scrap it reads 'Power Pound (400
        /// Scrap)' wrapped in gColor, because 400 exceeds 250. If an exception is caught, it is
        /// logged and null is returned.
        /// </summary>
        public DialogOption SetupOption(DialogOption option, DialogueSequence confirmSequence, string name, int cost, int bpNeeded)
        {
            try
            {
                option.locked = _currentBlueprints < bpNeeded;
                // Index 0 is the Buy button built by SetUpConfirm.
                DialogOption opt1 = confirmSequence.messages[0].playerOptions[0];
                opt1.locked = option.locked;
                opt1.cost = cost;
                if (_currentBlueprints >= bpNeeded)
                {
                    var activeSlot = SaveGameManager.activeSlot;
                    opt1.text = "Install (" + cost + " Scrap)";
                    string text = name + " (" + cost + " Scrap)";
                    // Scrap is compared only to choose the coloring; the entry stays unlocked even
                    // when the player cannot afford it.
                    if(cost > activeSlot.scrapCollected)
                    {
                        option.text = gColor + text + colorClose;
                    } else
                    {
                        option.text = text;
                    }
                } else
                {
                    opt1.text = "Install (" + cost + ")";
                    option.text = gColor + name + "</color> " + bColor + "(Unlocks at " + bpNeeded + " Blueprints)</color>";
                }
                return option;
            } catch(System.Exception e)
            {
                Debug.LogError(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Builds the success text from the pending count before the slot installs the modules,
        /// then saves and refreshes the player's state and UI. Example: 1 module ends the text with
        /// 'module!', and 2 end it with 'modules!'. The sound and the success sequence play even
        /// when no slot is active.
        /// </summary>
        public void InstallHealthModules()
        {
            if (SaveGameManager.activeSlot != null)
            {
                int unins = SaveGameManager.activeSlot.healthModulesAvailable;

                DialogConfig dialog = success.messages[0];
                dialog.text = "There you go! " + unins + " shiny new health " + (unins > 1 ? "modules!" : "module!");
                success.messages = new DialogConfig[] { dialog };

                SaveGameManager.activeSlot.InstallHealthModules();
                SaveGameManager.instance.Save(false);

                Player.instance.SyncWithSave();
                Player.instance.UpdateUI();
            }

            MusicManager.InterruptOneShot(onSuccessClip);
            success.TryStartSequence();
        }

        /// <summary>
        /// Each install method follows the same order: set the slot flag, rewrite the shared
        /// success text, save, then sync the player so the flag takes effect. The success clip and
        /// sequence run whether or not a slot exists.
        /// </summary>
        public void InstallLocator()
        {
            if (SaveGameManager.activeSlot != null)
            {
                SaveGameManager.activeSlot.chipLocator = true;

                DialogConfig dialog = success.messages[0];
                dialog.text = "There you go! To use the Tech Unit Locator just press [SELECT] while exploring the facility.";
                success.messages = new DialogConfig[] { dialog };

                SaveGameManager.instance.Save(false);
                Player.instance.SyncWithSave();
            }

            MusicManager.InterruptOneShot(onSuccessClip);
            success.TryStartSequence();
        }

        public void UpgradeChassis()
        {
            if (SaveGameManager.activeSlot != null)
            {
                SaveGameManager.activeSlot.reinforcedChassis = true;

                DialogConfig dialog = success.messages[0];
                dialog.text = "All done! Kent's minions better watch out!";
                success.messages = new DialogConfig[] { dialog };

                SaveGameManager.instance.Save(false);
                Player.instance.SyncWithSave();
            }

            MusicManager.InterruptOneShot(onSuccessClip);
            success.TryStartSequence();
        }

        public void UpgradeDoubleJump()
        {
            if (SaveGameManager.activeSlot != null)
            {
                SaveGameManager.activeSlot.doubleJumpUpgraded = true;

                DialogConfig dialog = success.messages[0];
                dialog.text = "There you go! Now you'll be able to jump not one, not two, but three times!";
                success.messages = new DialogConfig[] { dialog };

                SaveGameManager.instance.Save(false);
                Player.instance.SyncWithSave();
            }

            MusicManager.InterruptOneShot(onSuccessClip);
            success.TryStartSequence();
        }

        public void UpgradeGroundPound()
        {
            if(SaveGameManager.activeSlot != null)
            {
                SaveGameManager.activeSlot.groundPoundUpgraded = true;

                DialogConfig dialog = success.messages[0];
                dialog.text = "All done! Now when you ground pound you'll release a damaging wave.";
                success.messages = new DialogConfig[] { dialog };

                SaveGameManager.instance.Save(false);
                Player.instance.SyncWithSave();
            }

            MusicManager.InterruptOneShot(onSuccessClip);
            success.TryStartSequence();
        }

        public void UpgradeSideDash()
        {
            if (SaveGameManager.activeSlot != null)
            {
                SaveGameManager.activeSlot.sideDashUpgraded = true;

                DialogConfig dialog = success.messages[0];
                dialog.text = "That'll do it! From now on, dashing will render you temporarily invincible and deal damage to anything in your way.";
                // Only this install sets playOnShow, and the value stays on the shared success
                // config for later successes.
                dialog.playOnShow = onSuccessClip;
                success.messages = new DialogConfig[] { dialog };

                SaveGameManager.instance.Save(false);
                Player.instance.SyncWithSave();
            }

            MusicManager.InterruptOneShot(onSuccessClip);
            success.TryStartSequence();
        }

        /// <summary>
        /// Reopens the menu only when there are pending health modules or at least one blueprint.
        /// It reads the active slot directly, so it expects a slot to be loaded.
        /// </summary>
        public void ContinueDialogueIfModules()
        {
            int unins = SaveGameManager.activeSlot.healthModulesAvailable;
            _currentBlueprints = SaveGameManager.activeSlot.blueprintsAvailable;
            if (unins > 0 || _currentBlueprints > 0)
            {
                StartDialogue();
            }
        }
    }
}
