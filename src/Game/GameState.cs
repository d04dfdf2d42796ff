/*
 * Runs the game's three timelines (menu, background and level) and turns each tick's state into a
 * DrawList for rendering. Each timeline is a LevelData advanced by its own ITimingProvider. The
 * frame events in a timeline are text commands applied by Update once their frame is passed. Those
 * commands can pause, jump to named menu tags, load or unload levels and backgrounds, queue sounds
 * and rebind menu input. Menus and backgrounds load asynchronously into loadedMenu and
 * loadedBackground, are adopted at the end of Update, and then trigger MergeAll, which recomputes
 * the needed textures and audio and sets pendingResources. Call order is the constructor, then
 * Initialize once, then Update every tick; the next resume waits until Update is called with
 * isReady.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Miko2.Core;
using Miko2.Core.Font;
using Miko2.Core.Texture;
using Miko2.Game;
using Miko2.Game.Level;
using Miko2.Interfaces;
using Miko2.Util;

namespace Miko2.Game
{
    /// <summary>
    /// Set InputProvider before the first Update that finds a menu loaded, because UpdateMenu reads
    /// its Left, Right, OK and Cancel flags without a null check.
    /// </summary>
    public class GameState
    {
        // Conceptual space metrics
        public const float totalHeight = 2f;
        /// <summary>
        /// The conceptual height of 2 units maps onto these 720 physical rows, and the width
        /// follows from the same ratio.
        /// </summary>
        public const float physicalHeight = 720f;
        public const float physicalWidth = 1280f;
        /// <summary>
        /// Conceptual units per pixel: 2 / 720 ≈ 0.00278, which gives totalWidth 1280 × 2 / 720 ≈
        /// 3.556.
        /// </summary>
        public const float unitsPerPixel = totalHeight / physicalHeight;
        public const float totalWidth = physicalWidth * unitsPerPixel;

        // Game constants
        private const float CharactersPerSecond = 42;

        #region MENU
        public ISettings Settings { get; set; }
        public LevelData CurrentMenu { get; set; }
        /// <summary>
        /// Written only by the callback passed to GetLevelDataAsync in ResetMenu, and compared by
        /// reference with CurrentMenu in FinishLoadingMenu to detect a newly arrived menu.
        /// </summary>
        private LevelData loadedMenu = null;
        public string CurrentMenuName { get; private set; }
        public ITimingProvider MenuTimingProvider { get; set; }
        /// <summary>
        /// Maps menu tag names to frame numbers; it is rebuilt from "tag" events whenever a menu is
        /// adopted, and every jump_tag, tag_next and tag_die target is looked up here, so an
        /// unknown name throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, int> menuTags = null;
        /// <summary>
        /// These four hold the command string UpdateMenu runs when the matching input is pressed;
        /// "none" means the input is ignored, and they are reset to "none" on each menu adoption
        /// until action_* events set them.
        /// </summary>
        private string menuInputActionLeft;
        private string menuInputActionRight;
        private string menuInputActionOK;
        private string menuInputActionCancel;
        private int currentMenuFrameNumber;
        #endregion
        #region LEVEL
        /// <summary>
        /// Gates both level simulation and level drawing; enable_player sets it, while
        /// disable_player, load_level and unload_level clear it.
        /// </summary>
        public bool DisplayLevel { get; private set; }
        /// <summary>
        /// Set when a level is loaded or unloaded, and cleared again in Update's resume block once
        /// resources are ready.
        /// </summary>
        private bool loadingLevel;
        /// <summary>
        /// When it is true at resume time, the menu timeline stays paused for that one resume;
        /// Update then sets it back to false, so it affects a single resume only.
        /// </summary>
        public bool ExternalLevelLoad { get; set; }
        #endregion

        #region BACKGROUND
        public LevelData CurrentBackground { get; set; }
        private LevelData loadedBackground = null;
        public string CurrentBackgroundName { get; private set; }
        public ITimingProvider BackgroundTimingProvider { get; set; }
        /// <summary>
        /// Menu tag names jumped to when the level ends (tagNext) or when the last life is lost
        /// (tagDie); menu events set them, and ResetLevel and the level-end path empty them again.
        /// </summary>
        private string tagNext;
        private string tagDie;
        /// <summary>
        /// Set by the menu "exit" command; UpdateMenuEvents then reports the menu end on the same
        /// tick, so Update returns false.
        /// </summary>
        private bool forcedMenuEnd = false;
        /// <summary>
        /// Set by the level "end_level" command to end the level on its next check; while it is
        /// set, UpdateMenu also ignores all input.
        /// </summary>
        private bool forcedLevelEnd = false;
        /// <summary>
        /// True from ResetBackground until FinishLoadingBackground adopts the new data; during that
        /// window Update re-pauses the menu every tick and the resume block is skipped.
        /// </summary>
        private bool loadingBackgroundAsync = false;
        /// <summary>
        /// The background frame seen last tick, used to work out how many frames elapsed since.
        /// </summary>
        private int currentBackgroundFrameNumber;
        /// <summary>
        /// Background timeline frame divided by 15; for example, frame 90 gives 6.0. It is the
        /// animation time for the player and for enemy sprites.
        /// </summary>
        private float currentBackgroundAnimationFrame;
        /// <summary>
        /// Marks that the background timeline must be started in the next resume block after a
        /// load_background command.
        /// </summary>
        private bool loadingBackground;
        #endregion

        #region LEVEL
        public LevelData CurrentLevel { get; set; }
        public string CurrentLevelName { get; private set; }
        public ITimingProvider LevelTimingProvider { get; set; }
        private int currentLevelFrameNumber;
        #endregion
        #region GENERIC RESOURCE MAPPING
        /// <summary>
        /// Loaded once in ResetData from the texture set that matches the UI language; GetDrawList
        /// and every Merge of textures read it, so it must exist before MergeAll runs.
        /// </summary>
        private TextureData textureData;
        /// <summary>
        /// Object ID of "gui_tutorial"; level overlays with this type are drawn only while
        /// showTutorial is set.
        /// </summary>
        private ushort tutorialObject;
        private FontMapping fontMapping;
        /// <summary>
        /// Set in MergeTextures to the ID of "gothic24.png" and passed to AddText together with
        /// fontMapping.
        /// </summary>
        private byte fontTextureID;
        #endregion
        #region TEXTURE
        /// <summary>
        /// Texture IDs held after the last merge; NewTextures and OldTextures collect differences
        /// against it and are public so they can be read and replaced from outside.
        /// </summary>
        private List<byte> CurrentTextures { get; set; }

        public List<byte> NewTextures { get; set; }

        public List<byte> OldTextures { get; set; }
        #endregion
        #region DRAW LIST
        public DrawList DrawList { get; set; }
        #endregion

        #region SOUND

        /// <summary>
        /// OldBGM, CurrentBGM and NewBGM are changed together in ResetLevel; OldBGM keeps the
        /// previous track whenever the level's BGM changes.
        /// </summary>
        public string OldBGM { get; set; }
        public string CurrentBGM { get; set; }
        public string NewBGM { get; set; }
        /// <summary>
        /// Set by transient_bgm commands from menu events or from menu input; this class never
        /// clears it.
        /// </summary>
        public string TransientBGMCommand { get; set; }

        /// <summary>
        /// Sound names to play are appended here by play_sfx events and by player death, extend and
        /// move; this class only appends and never removes entries.
        /// </summary>
        public List<string> QueuedForPlaySFX { get; set; }
        private List<string> CurrentSFX { get; set; }
        public List<string> NewSFX { get; set; }
        public List<string> OldSFX { get; set; }

        /// <summary>
        /// Lengths in seconds keyed by audio name; this class only reads them, in the "pause
        /// voice_length" command, where the current voice must already be a key.
        /// </summary>
        public Dictionary<string, float> AudioLengths { get; set; }

        private List<string> CurrentVoices { get; set; }

        public List<string> NewVoices { get; set; }

        public List<string> OldVoices { get; set; }

        /// <summary>
        /// Holds "voice_" plus the event parameter; it is cleared when a voice pause ends and on
        /// every ResetLevel.
        /// </summary>
        public string CurrentVoice { get; private set; }

        private List<string> CurrentBGFX { get; set; }

        public List<string> NewBGFX { get; set; }

        public List<string> OldBGFX { get; set; }
        #endregion
        private GUIState guiState;
        private bool atRootMenu;

        /// <summary>
        /// Set by set_element_type; while true, level completion saves no score and unlocks
        /// nothing, and the value is passed on to PlayerState and guiState.
        /// </summary>
        private bool practiceMode;
        /// <summary>
        /// While true, the OK input in UpdateMenu is ignored; SetElementType sets it from the
        /// unlock progress, and a jump_tag from menu input clears it.
        /// </summary>
        private bool isItemLocked;
        /// <summary>
        /// Set only by a "start" element when nothing has been unlocked for any character; it
        /// decides whether tutorial overlays are drawn.
        /// </summary>
        private bool showTutorial;

        /// <summary>
        /// Effect commands from "bgfx" events of both the menu and the level timelines are appended
        /// here; this class does not remove them.
        /// </summary>
        public List<string> BGFXCommands { get; private set; }

        public IInputProvider InputProvider { get; set; }

        public PlayerState PlayerState { get; private set; }

        #region MISC.
        /// <summary>
        /// Seconds left in a level pause; while above zero, enable_player does not start the level,
        /// and UpdateBackground counts it down.
        /// </summary>
        public float VoicePauseTimeout { get; set; }
        /// <summary>
        /// Seconds since the current text was set; 1000 shows the whole text at once, because
        /// TextDisplayCharacters clamps to the text length.
        /// </summary>
        public float TextDisplayTime { get; set; }
        public string CurrentText { get; set; }
        #endregion

        /// <summary>
        /// Raised by each MergeAll; Update resumes paused timelines and builds a DrawList only
        /// after a tick with isReady has lowered it again.
        /// </summary>
        private bool pendingResources;
        #region Properties
        /// <summary>
        /// Returns how many characters of CurrentText to show. With TextDisplayTime 1.0 it returns
        /// 42, and with 1000 it would be 42000 but is clamped to the length, which keeps the
        /// Substring in GetDrawList in range.
        /// </summary>
        private int TextDisplayCharacters
        {
            get
            {
                int value = (int)(TextDisplayTime * CharactersPerSecond);
                if (value > CurrentText.Length)
                {
                    return CurrentText.Length;
                }
                return value;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// The settings must not be null, since the device size is read from them here; no
        /// resources are loaded until Initialize.
        /// </summary>
        public GameState(ISettings settings)
        {
            #region MENU
            CurrentMenu = null;
            CurrentMenuName = "";
            MenuTimingProvider = new NullTimingProvider();
            currentMenuFrameNumber = 0;
            #endregion
            #region LEVEL
            DisplayLevel = false;
            loadingLevel = false;
            forcedMenuEnd = false;
            forcedLevelEnd = false;
            ExternalLevelLoad = false;
            #endregion
            #region BACKGROUND
            loadingBackgroundAsync = false;
            CurrentBackground = null;
            CurrentBackgroundName = "";
            BackgroundTimingProvider = new NullTimingProvider();
            currentBackgroundFrameNumber = 0;
            currentBackgroundAnimationFrame = 0f;
            loadingBackground = false;
            #endregion
            #region LEVEL
            CurrentLevel = null;
            CurrentLevelName = "";
            LevelTimingProvider = new NullTimingProvider();
            currentLevelFrameNumber = 0;
            #endregion
            PlayerState = null;
            #region TEXTURE
            CurrentTextures = new List<byte>();
            NewTextures = new List<byte>();
            OldTextures = new List<byte>();
            #endregion
            #region DRAW LIST
            DrawList = null;
            #endregion
            #region SOUND
            OldBGM = "";
            CurrentBGM = "";
            NewBGM = "";
            TransientBGMCommand = "";
            QueuedForPlaySFX = new List<string>();
            CurrentSFX = new List<string>();
            NewSFX = new List<string>();
            OldSFX = new List<string>();
            AudioLengths = new Dictionary<string, float>();
            CurrentVoices = new List<string>();
            NewVoices = new List<string>();
            OldVoices = new List<string>();
            CurrentVoice = "";
            CurrentBGFX = new List<string>();
            NewBGFX = new List<string>();
            OldBGFX = new List<string>();
            #endregion
            #region MISC.
            VoicePauseTimeout = 0f;
            TextDisplayTime = 0f;
            CurrentText = "";
            #endregion
            BGFXCommands = new List<string>();

            Settings = settings;

            guiState = new GUIState(Settings.DeviceWidth, Settings.DeviceHeight);
            atRootMenu = true;
            practiceMode = false;
            isItemLocked = false;
            // Starts raised so that nothing resumes or draws before the first merge has been
            // acknowledged with isReady.
            pendingResources = true;

            tutorialObject = 0;
        }
        #endregion

        #region Startup
        /// <summary>
        /// The menu name must be set before ResetAll because ResetMenu throws on an empty name, and
        /// ResetData must run first because MergeAll reads textureData. A second call throws from
        /// ResetData.
        /// </summary>
        public void Initialize()
        {
            CurrentMenuName = "menu_demo";
            ResetData();
            ResetAll();
        }
        #endregion

        #region RESOURCE MANAGEMENT
        /// <summary>
        /// Recomputes each resource category against the currently loaded menu, background and
        /// level, then raises pendingResources so that Update holds the timelines until the caller
        /// reports readiness.
        /// </summary>
        private void MergeAll()
        {
            MergeTextures();
            MergeSFX();
            MergeVoices();
            MergeBGFX();
            pendingResources = true;
        }

        /// <summary>
        /// Collects the needed texture IDs into allTextures: the font texture first, then the GUI
        /// animations, and then those of whichever of the level, background and menu are loaded.
        /// </summary>
        private void MergeTextures()
        {
            List<byte> allTextures = new List<byte>();

            fontTextureID = TextureInfo.GetTextureID("gothic24.png");
            allTextures.Add(fontTextureID);

            // GetTextureList maps a set of required animations to texture IDs from textureData.
            allTextures = SetMath.Union<byte>(allTextures, textureData.GetTextureList(guiState.RequiredAnimations));
            if (CurrentLevel != null)
            {
                allTextures = SetMath.Union<byte>(allTextures, textureData.GetTextureList(CurrentLevel.RequiredAnimations));
            }
            if (CurrentBackground != null)
            {
                allTextures = SetMath.Union<byte>(allTextures, textureData.GetTextureList(CurrentBackground.RequiredAnimations));
            }
            if (CurrentMenu != null)
            {
                List<byte> menuTextures = textureData.GetTextureList(CurrentMenu.RequiredAnimations);

                // allowOnce stays empty unless a level is loaded; in that case the five named
                // images are put through Abjunction against the menu's list before it is joined
                // in.
                HashSet<byte> allowOnce = new HashSet<byte>();
                if (CurrentLevel != null)
                {
                    allowOnce.Add(TextureInfo.GetTextureID("credits.png"));
                    allowOnce.Add(TextureInfo.GetTextureID("credits_en.png"));
                    allowOnce.Add(TextureInfo.GetTextureID("logo_text.png"));
                    allowOnce.Add(TextureInfo.GetTextureID("logo_text_en.png"));
                    allowOnce.Add(TextureInfo.GetTextureID("taltalin.png"));
                }

                allTextures = SetMath.Union<byte>(allTextures, SetMath.Abjunction<byte>(menuTextures, allowOnce));
            }

            // New and Old are computed against CurrentTextures before it is rebuilt below, so
            // their order matters. Both are combined with their own previous contents rather than
            // replaced, so entries from earlier merges remain until the lists are replaced from
            // outside.
            NewTextures = SetMath.Union<byte>(NewTextures, SetMath.Abjunction<byte>(allTextures, CurrentTextures));
            OldTextures = SetMath.Union<byte>(OldTextures, SetMath.Abjunction<byte>(CurrentTextures, allTextures));

            // Rebuilds the current set from itself, the accumulated NewTextures and the
            // accumulated OldTextures.
            CurrentTextures = SetMath.Abjunction<byte>(SetMath.Union<byte>(CurrentTextures, NewTextures), OldTextures);
        }

        /// <summary>
        /// Builds the needed sound-effect names: the three game sounds while a level is loaded,
        /// plus every name in the menu's play_sfx commands, with the twelve named menu sounds put
        /// through Abjunction while a level is loaded.
        /// </summary>
        private void MergeSFX()
        {
            List<string> allSFX = new List<string>();
            HashSet<string> allowOnceSFX = new HashSet<string>();

            if (CurrentLevel != null)
            {
                allSFX.Add("sfx_game_extend");
                allSFX.Add("sfx_game_die");
                allSFX.Add("sfx_game_move");

                allowOnceSFX.Add("sfx_menu_kaede_credits");
                allowOnceSFX.Add("sfx_menu_kaede_music");
                allowOnceSFX.Add("sfx_menu_kaede_practice");
                allowOnceSFX.Add("sfx_menu_kaede_start");
                allowOnceSFX.Add("sfx_menu_sanae_credits");
                allowOnceSFX.Add("sfx_menu_sanae_music");
                allowOnceSFX.Add("sfx_menu_sanae_practice");
                allowOnceSFX.Add("sfx_menu_sanae_start");
                allowOnceSFX.Add("sfx_menu_yuu_credits");
                allowOnceSFX.Add("sfx_menu_yuu_music");
                allowOnceSFX.Add("sfx_menu_yuu_practice");
                allowOnceSFX.Add("sfx_menu_yuu_start");
            }
            // Each play_sfx command here must carry a name after the space, or parts[1] throws
            // IndexOutOfRangeException.
            if (CurrentMenu != null)
            {
                foreach (Event eventObject in CurrentMenu.Footer.Events)
                {
                    foreach (string eventCommand in eventObject.Params)
                    {
                        string[] parts = eventCommand.Split(' ');
                        switch (parts[0])
                        {
                            case "play_sfx":
                                allSFX.Add(parts[1]);
                                break;
                        }
                    }
                }
            }

            // allowOnceSFX is empty without a level, so this step affects the list only while a
            // level is loaded.
            allSFX = SetMath.Abjunction<string>(allSFX, allowOnceSFX);

            NewSFX = SetMath.Union<string>(NewSFX, SetMath.Abjunction<string>(allSFX, CurrentSFX));
            OldSFX = SetMath.Union<string>(OldSFX, SetMath.Abjunction<string>(CurrentSFX, allSFX));

            CurrentSFX = SetMath.Abjunction<string>(SetMath.Union<string>(CurrentSFX, NewSFX), OldSFX);
        }

        /// <summary>
        /// Collects the voices named by the level's "voice" commands; with no level, the needed
        /// list is empty, so all current voices pass to the Old side.
        /// </summary>
        private void MergeVoices()
        {
            List<string> allVoices = new List<string>();

            if (CurrentLevel != null)
            {
                foreach (Event eventObject in CurrentLevel.Footer.Events)
                {
                    foreach (string eventCommand in eventObject.Params)
                    {
                        string[] parts = eventCommand.Split(' ');
                        switch (parts[0])
                        {
                            case "voice":
                                // Uses the same "voice_" prefix that ApplyLevelEvent puts on
                                // CurrentVoice, so the two name forms agree.
                                allVoices.Add("voice_" + parts[1]);
                                break;
                        }
                    }
                }
            }

            NewVoices = SetMath.Union<string>(NewVoices, SetMath.Abjunction<string>(allVoices, CurrentVoices));
            OldVoices = SetMath.Union<string>(OldVoices, SetMath.Abjunction<string>(CurrentVoices, allVoices));

            CurrentVoices = SetMath.Abjunction<string>(SetMath.Union<string>(CurrentVoices, NewVoices), OldVoices);
        }

        private void MergeBGFX()
        {
            // menuBGFX collects the menu's bgfx entries and levelBGFX the level's; allBGFX ends up
            // as the union of both.
            List<string> allBGFX = new List<string>();
            HashSet<string> menuBGFX = new HashSet<string>();

            if(CurrentMenu != null)
            {
                foreach (Event eventObject in CurrentMenu.Footer.Events)
                {
                    foreach (string eventCommand in eventObject.Params)
                    {
                        string[] parts = eventCommand.Split(' ');
                        switch (parts[0])
                        {
                            case "bgfx":
                                menuBGFX.Add(parts[1]);
                                break;
                        }
                    }
                }
            }

            HashSet<string> levelBGFX = new HashSet<string>();
            if (CurrentLevel != null)
            {
                foreach (Event eventObject in CurrentLevel.Footer.Events)
                {
                    foreach (string eventCommand in eventObject.Params)
                    {
                        string[] parts = eventCommand.Split(' ');
                        switch (parts[0])
                        {
                            case "bgfx":
                                levelBGFX.Add(parts[1]);
                                break;
                        }
                    }
                }
            }

            allBGFX = SetMath.Union<string>(menuBGFX, levelBGFX);

            // Same three steps as MergeTextures: compare against the current set, accumulate into
            // New and Old, then rebuild the current set.
            NewBGFX = SetMath.Union<string>(NewBGFX, SetMath.Abjunction<string>(allBGFX, CurrentBGFX));
            OldBGFX = SetMath.Union<string>(OldBGFX, SetMath.Abjunction<string>(CurrentBGFX, allBGFX));

            CurrentBGFX = SetMath.Abjunction<string>(SetMath.Union<string>(CurrentBGFX, NewBGFX), OldBGFX);
        }
        #endregion

        #region STATE RESET
        /// <summary>
        /// At startup the background name is empty, so ResetBackground returns at once. ResetLevel
        /// is told not to merge because MergeAll follows anyway. The menu is still loading here, so
        /// FinishLoadingMenu merges again once it arrives.
        /// </summary>
        public void ResetAll()
        {
            ResetMenu();
            ResetBackground(false);
            ResetLevel(false);
            MergeAll();
        }

        /// <summary>
        /// Throws if texture data is already present, so it can run only once per instance.
        /// </summary>
        private void ResetData()
        {
            if(textureData != null)
            {
                throw new InvalidOperationException();
            }
            // The Japanese UI uses "texdata"; every other language falls back to "texdata_en".
            if (Settings.Language == UILanguage.Japanese)
            {
                textureData = ResourceManager.GetTextureData("texdata");
            }
            else
            {
                textureData = ResourceManager.GetTextureData("texdata_en");
            }

            tutorialObject = TextureInfo.GetObjectID("gui_tutorial");
        }

        /// <summary>
        /// Throws when no menu name is set. Both references are cleared so that FinishLoadingMenu
        /// sees them as equal until the callback delivers the new data.
        /// </summary>
        public void ResetMenu()
        {
            if (CurrentMenuName == "")
            {
                throw new InvalidOperationException();   
            }
            CurrentMenu = null;
            loadedMenu = null;
            ResourceManager.GetLevelDataAsync(CurrentMenuName, (levelData) => { loadedMenu = levelData; });
        }

        private void FinishLoadingMenu()
        {
            // The lambda in ResetMenu fills loadedMenu later, and until then both are null, so this
            // returns early. A new menu is taken over exactly once, when the reference changes.
            if (CurrentMenu == loadedMenu)
            {
                return;
            }
            CurrentMenu = loadedMenu;
            // Tag events read "tag <name> <frame>"; a non-numeric frame makes int.Parse throw, and
            // a repeated name makes Dictionary.Add throw.
            menuTags = new Dictionary<string, int>();
            foreach (Event eventObject in CurrentMenu.Footer.Events)
            {
                foreach (string eventCommand in eventObject.Params)
                {
                    string[] parts = eventCommand.Split(' ');
                    switch (parts[0])
                    {
                        case "tag":
                            menuTags.Add(parts[1], int.Parse(parts[2]));
                            break;
                    }
                }
            }
            // Clears the bindings of the previous menu, so no input does anything until this
            // menu's action_* events run.
            menuInputActionLeft = "none";
            menuInputActionRight = "none";
            menuInputActionOK = "none";
            menuInputActionCancel = "none";

            fontMapping = ResourceManager.GetFontMapping("gothic24");

            guiState.Initialize();
            VoicePauseTimeout = 0f;
            TextDisplayTime = 0f;
            CurrentText = "";
            forcedMenuEnd = false;
            MergeAll();
        }

        /// <summary>
        /// An empty name leaves the current background untouched. Otherwise the menu is paused, the
        /// old data is dropped and the async load starts; Update keeps the menu paused until
        /// FinishLoadingBackground runs. The mergeResources argument is not read here.
        /// </summary>
        public void ResetBackground(bool mergeResources)
        {
            if (CurrentBackgroundName == "")
            {
                return;
            }
            MenuTimingProvider.Pause();
            CurrentBackground = null;
            loadedBackground = null;
            // Runs after both references are cleared, so the collection can reclaim the previous
            // background's data before the new one loads.
            GC.Collect();
            loadingBackgroundAsync = true;
            ResourceManager.GetLevelDataAsync(CurrentBackgroundName, (levelData) => { loadedBackground = levelData; });
        }

        /// <summary>
        /// Adopts the background delivered by the callback, once per new reference, in the same way
        /// as FinishLoadingMenu.
        /// </summary>
        private void FinishLoadingBackground()
        {
            if (CurrentBackground == loadedBackground)
            {
                return;
            }
            CurrentBackground = loadedBackground;
            // Clearing the flag ends the per-tick menu pause in Update and allows the resume block
            // to run after the MergeAll below.
            loadingBackgroundAsync = false;

            // Restarts the background timeline at frame 0, so the frame-delta calculation in
            // Update starts from the beginning.
            currentBackgroundFrameNumber = 0;
            BackgroundTimingProvider.Seek(0);

            MergeAll();
        }

        /// <summary>
        /// Loads the level named by CurrentLevelName synchronously, or clears the level when the
        /// name is empty; it also resets the voice, text and menu tag state tied to a level run.
        /// </summary>
        public void ResetLevel(bool mergeResources)
        {
            // Streaming is stopped and the data freed before the reference is replaced, in both
            // branches.
            if (CurrentLevel != null)
            {
                CurrentLevel.StopStreaming();
                CurrentLevel.Free();
            }
            // Empty name: the BGM moves to the Old slot and New and Current become empty; for
            // example, "a" turns into OldBGM "a" and CurrentBGM "". PlayerState is dropped.
            if (CurrentLevelName == "")
            {
                CurrentLevel = null;
                OldBGM = CurrentBGM;
                NewBGM = "";
                CurrentBGM = NewBGM;
                PlayerState = null;
            }
            else
            {
                CurrentLevel = ResourceManager.GetLevelDataStreamed(CurrentLevelName);
                currentLevelFrameNumber = 0;
                LevelTimingProvider.Seek(0);
                // The BGM slots change only when the header asks for a track different from
                // NewBGM, so consecutive levels sharing one track leave it as it is.
                if (NewBGM != CurrentLevel.Header.BGM)
                {
                    OldBGM = CurrentBGM;
                    NewBGM = CurrentLevel.Header.BGM;
                    CurrentBGM = NewBGM;
                }
                // The character comes from the header's CharacterID; names other than kaede, sanae
                // and yuu start with a stored hi score of 0.
                string characterName = TextureInfo.GetObjectName((ushort)CurrentLevel.Header.CharacterID);
                int storedHiScore = 0;
                switch (characterName)
                {
                    case "kaede":
                        storedHiScore = Settings.HiScoreKaede;
                        break;
                    case "sanae":
                        storedHiScore = Settings.HiScoreSanae;
                        break;
                    case "yuu":
                        storedHiScore = Settings.HiScoreYuu;
                        break;
                }
                // A fresh PlayerState is built for every load, using the current practiceMode.
                PlayerState = new PlayerState(characterName, CurrentLevel.Header.Rails, CurrentLevel.Header.InitialRail, storedHiScore, practiceMode);
                PlayerState.Reset();
            }
            // These resets also clear tagNext and tagDie, so a tag_next placed before load_level
            // in the same event is wiped, while one placed after it survives.
            CurrentVoice = "";
            VoicePauseTimeout = 0f;
            CurrentText = "";
            tagNext = "";
            tagDie = "";
            forcedLevelEnd = false;
            if (mergeResources)
            {
                MergeAll();
            }
        }
        #endregion

        #region TIMELINE LOGIC
        /// <summary>
        /// Applies one menu event if its frame lies in (previous, new]. It returns true for an
        /// already applied event so the scan goes on, and false for a later event so the scan
        /// stops. Events must therefore be sorted by Frame. For previous 10 and new 12, events at
        /// 11 and 12 run, one at 10 is skipped and one at 13 ends the scan.
        /// </summary>
        private bool ApplyMenuEvent(Event eventData, int previousMenuFrameNumber, int newMenuFrameNumber, ref int jumpToFrameNumber)
        {
            if (eventData.Frame <= previousMenuFrameNumber)
            {
                return true;
            }
            else if (eventData.Frame > newMenuFrameNumber)
            {
                return false;
            }
            bool continueUpdate = true;
            foreach (string eventCommand in eventData.Params)
            {
                // Splits once into the command and the rest; subparts then splits the rest on
                // spaces. Commands that read parts[1] or subparts need an argument, or they throw.
                string[] parts = eventCommand.Split(new[] { ' ' }, 2);
                if (parts.Length == 0)
                {
                    continue;
                }
                string command = parts[0];
                string[] subparts = (parts.Length >= 2 ? parts[1].Split(' ') : null);
                // Commands that set continueUpdate to false still let the remaining Params of this
                // event run, but they stop the scan over later events for this tick.
                switch (command)
                {
                    case "action_all":
                        menuInputActionLeft = parts[1];
                        menuInputActionRight = parts[1];
                        menuInputActionOK = parts[1];
                        menuInputActionCancel = parts[1];
                        break;
                    case "action_left":
                        menuInputActionLeft = parts[1];
                        break;
                    case "action_right":
                        menuInputActionRight = parts[1];
                        break;
                    case "action_ok":
                        menuInputActionOK = parts[1];
                        break;
                    case "action_cancel":
                        if (parts[1] != "none")
                        {
                            atRootMenu = (parts[1].Contains("bye"));
                        }
                        menuInputActionCancel = parts[1];
                        break;
                    case "tag_next":
                        tagNext = parts[1];
                        break;
                    case "tag_die":
                        tagDie = parts[1];
                        break;
                    // Holds the menu at this event's frame. When the timeline resumes, later
                    // events sharing this frame count as already passed and are skipped.
                    case "wait":
                        MenuTimingProvider.Pause();
                        jumpToFrameNumber = eventData.Frame;
                        continueUpdate = false;
                        break;
                    // Jumps by seeking the provider and also setting jumpToFrameNumber, so
                    // currentMenuFrameNumber matches the seek on this same tick.
                    case "jump_tag":
                        jumpToFrameNumber = menuTags[subparts[0]];
                        MenuTimingProvider.Seek(jumpToFrameNumber);
                        MenuTimingProvider.Play();
                        continueUpdate = false;
                        break;
                    // Chooses one of the space-separated tags with equal chance, using the shared
                    // static Random.
                    case "jump_tag_random":
                        string targetTag = subparts[randomSource.Next(subparts.Length)];
                        jumpToFrameNumber = menuTags[targetTag];
                        MenuTimingProvider.Seek(jumpToFrameNumber);
                        MenuTimingProvider.Play();
                        continueUpdate = false;
                        break;
                    case "play_sfx":
                        QueuedForPlaySFX.Add(subparts[0]);
                        break;
                    case "load_background":
                        // The background reloads only on a new name, and only then does the menu
                        // pause and hold; the background already loaded lets the menu go on. The
                        // reload goes through loadingBackgroundAsync and FinishLoadingBackground,
                        // whose MergeAll lets Update resume both timelines.
                        if (CurrentBackgroundName != subparts[0])
                        {
                            CurrentBackgroundName = subparts[0];
                            ResetBackground(true);
                            loadingBackground = true;
                            MenuTimingProvider.Pause();
                            jumpToFrameNumber = eventData.Frame;
                            continueUpdate = false;
                        }
                        break;
                    // The level is loaded synchronously inside ResetLevel and merged; the menu
                    // waits paused until the next resume block, and the level stays hidden until
                    // enable_player.
                    case "load_level":
                        CurrentLevelName = subparts[0];
                        ResetLevel(true);
                        DisplayLevel = false;
                        loadingLevel = true;
                        MenuTimingProvider.Pause();
                        jumpToFrameNumber = eventData.Frame;
                        continueUpdate = false;
                        break;
                    // With an empty name, ResetLevel removes the level and PlayerState; outside
                    // practice, this also marks a return to the root menu.
                    case "unload_level":
                        if (!practiceMode)
                        {
                            atRootMenu = true;
                        }
                        CurrentLevelName = "";
                        ResetLevel(true);
                        DisplayLevel = false;
                        loadingLevel = true;
                        MenuTimingProvider.Pause();
                        jumpToFrameNumber = eventData.Frame;
                        continueUpdate = false;
                        break;
                    // If a voice pause is still counting down, the level is only shown;
                    // UpdateBackground starts it when the pause ends.
                    case "enable_player":
                        if (VoicePauseTimeout <= 0f)
                        {
                            LevelTimingProvider.Play();
                        }
                        DisplayLevel = true;
                        break;
                    case "disable_player":
                        LevelTimingProvider.Pause();
                        DisplayLevel = false;
                        break;
                    // Passes everything after the command, such as "practice_kaede_level2", to
                    // SetElementType.
                    case "set_element_type":
                        SetElementType(parts[1]);
                        break;
                    case "bgfx":
                        BGFXCommands.Add(parts[1]);
                        break;
                    case "transient_bgm":
                        TransientBGMCommand = parts[1];
                        break;
                    case "exit":
                        forcedMenuEnd = true;
                        break;
                    // Any command not listed here throws, naming the command.
                    default:
                        throw new NotSupportedException(command);
                }
            }
            return continueUpdate;
        }

        /// <summary>
        /// Same frame window, ordering rule and return meaning as ApplyMenuEvent, applied to level
        /// events and to currentLevelFrameNumber.
        /// </summary>
        private bool ApplyLevelEvent(Event eventData, int previousLevelFrameNumber, int newLevelFrameNumber, ref int jumpToFrameNumber)
        {
            if (eventData.Frame <= previousLevelFrameNumber)
            {
                return true;
            }
            else if (eventData.Frame > newLevelFrameNumber)
            {
                return false;
            }
            bool continueUpdate = true;
            foreach (string eventCommand in eventData.Params)
            {
                string[] parts = eventCommand.Split(new[] { ' ' }, 2);
                if (parts.Length == 0)
                {
                    continue;
                }
                string command = parts[0];
                // A command with no argument gets an empty param, but "bgfx" reads parts[1]
                // directly and so needs one.
                string param = (parts.Length >= 2 ? parts[1] : "");
                switch (command)
                {
                    case "rhythm":
                        PlayerState.SetRhythm(param);
                        break;
                    case "disable_movement":
                        PlayerState.MovementEnabled = false;
                        break;
                    case "enable_movement":
                        PlayerState.MovementEnabled = true;
                        break;
                    case "voice":
                        CurrentVoice = "voice_" + param;
                        break;
                    // Each language uses its own text command, and the other language's command is
                    // skipped. A literal backslash-n in the data becomes a line break.
                    case "set_text":
                        if(Settings.Language != UILanguage.Japanese){
                            break;
                        }
                        CurrentText = param.Replace(@"\n", "\n");
                        // While the background is playing, the text is revealed from the first
                        // character; otherwise 1000 s makes the whole text show at once.
                        TextDisplayTime = (BackgroundTimingProvider.IsPlaying ? 0 : 1000);
                        break;
                    case "set_text_en":
                        if(Settings.Language != UILanguage.English) {
                            break;
                        }
                        CurrentText = param.Replace(@"\n", "\n");
                        TextDisplayTime = (BackgroundTimingProvider.IsPlaying ? 0 : 1000);
                        break;
                    case "clear_text":
                        CurrentText = "";
                        break;
                    // Pauses the level and holds it at this frame for the given seconds;
                    // UpdateBackground counts the time down and restarts the level.
                    case "pause":
                        if (param == "voice_length")
                        {
                            // Voice pauses last at least 2 s: a 1.5 s clip gives 2.0 and a 3.0 s
                            // clip gives 3.2.
                            if (AudioLengths[CurrentVoice] < 2.0f)
                            {
                                VoicePauseTimeout = 2.0f;
                            }
                            else
                            {
                                VoicePauseTimeout = AudioLengths[CurrentVoice] + 0.2f;
                            }
                        }
                        else
                        {
                            // The number is parsed with the invariant culture, so "1.5" reads the
                            // same in every locale; non-numeric text throws.
                            VoicePauseTimeout = float.Parse(param, CultureInfo.InvariantCulture);
                        }
                        LevelTimingProvider.Pause();
                        jumpToFrameNumber = eventData.Frame;
                        continueUpdate = false;
                        break;
                    // Seeks and plays without setting jumpToFrameNumber, so this tick still
                    // records newLevelFrameNumber; after a backward seek, the next tick sees no
                    // forward step and applies no events.
                    case "seek":
                        LevelTimingProvider.Seek(int.Parse(param));
                        LevelTimingProvider.Play();
                        break;
                    case "spawn_player":
                        PlayerState.Revive();
                        break;
                    case "end_level":
                        forcedLevelEnd = true;
                        break;
                    case "bgfx":
                        BGFXCommands.Add(parts[1]);
                        break;
                    default:
                        throw new NotSupportedException(command);
                }
            }
            return continueUpdate;
        }

        /// <summary>
        /// Advances currentMenuFrameNumber and applies the events crossed; it returns true once the
        /// menu has run past its last frame or "exit" was seen.
        /// </summary>
        private bool UpdateMenuEvents(int previousMenuFrameNumber, int newMenuFrameNumber)
        {
            int jumpToFrameNumber = -1;
            // While paused, the provider's frame is ignored and the frame number stays at its
            // previous value.
            if (!MenuTimingProvider.IsPlaying)
            {
                currentMenuFrameNumber = previousMenuFrameNumber;
            }
            else
            {
                if (newMenuFrameNumber > previousMenuFrameNumber)
                {
                    foreach (Event eventData in CurrentMenu.Footer.Events)
                    {
                        if (!ApplyMenuEvent(eventData, previousMenuFrameNumber, newMenuFrameNumber, ref jumpToFrameNumber))
                        {
                            break;
                        }
                    }
                }
                // A jump or a hold takes priority over the provider's frame for this tick.
                currentMenuFrameNumber = (jumpToFrameNumber == -1 ? newMenuFrameNumber : jumpToFrameNumber);
            }
            // Clamps to the last frame when ending; for example, with 300 frames and a provider
            // frame of 305, the frame becomes 299 and the method returns true.
            if ((currentMenuFrameNumber >= CurrentMenu.Frames.Count) || forcedMenuEnd)
            {
                currentMenuFrameNumber = CurrentMenu.Frames.Count - 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Level counterpart of UpdateMenuEvents; the result asks Update to run the level-end path.
        /// </summary>
        private bool UpdateLevelEvents(int previousLevelFrameNumber, int newLevelFrameNumber)
        {
            int jumpToFrameNumber = -1;
            if (!LevelTimingProvider.IsPlaying)
            {
                currentLevelFrameNumber = previousLevelFrameNumber;
            }
            else
            {
                if (newLevelFrameNumber > previousLevelFrameNumber)
                {
                    foreach (Event eventData in CurrentLevel.Footer.Events)
                    {
                        if (!ApplyLevelEvent(eventData, previousLevelFrameNumber, newLevelFrameNumber, ref jumpToFrameNumber))
                        {
                            break;
                        }
                    }
                }
                currentLevelFrameNumber = (jumpToFrameNumber == -1 ? newLevelFrameNumber : jumpToFrameNumber);
            }
            // The level ends on reaching its last frame (TotalFrameCount − 1), one frame earlier
            // than the menu test; with 1000 frames, frame 999 ends it.
            if ((currentLevelFrameNumber >= CurrentLevel.TotalFrameCount - 1) || forcedLevelEnd)
            {
                currentLevelFrameNumber = CurrentLevel.TotalFrameCount - 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the bound menu command for at most one input per tick.
        /// </summary>
        private void UpdateMenu(IInputProvider inputProvider)
        {
            string actionCode = "none";
            bool validItem = false;

            // Input is ignored from the moment end_level fires until the next ResetLevel clears
            // the flag.
            if (forcedLevelEnd)
            {
                return;
            }

            // Priority is Left, Right, OK, Cancel. A locked OK is skipped, so Cancel is still
            // checked when OK and Cancel are both pressed.
            if (inputProvider.Left)
            {
                actionCode = menuInputActionLeft;
            }
            else if (inputProvider.Right)
            {
                actionCode = menuInputActionRight;
            }
            else if (inputProvider.OK && !isItemLocked)
            {
                actionCode = menuInputActionOK;
            }
            else if (inputProvider.Cancel)
            {
                if (!validItem)
                {
                    actionCode = menuInputActionCancel;
                }
            }
            else
            {
                return;
            }
            if (actionCode == "none")
            {
                return;
            }
            // Only jump_tag and transient_bgm are accepted; any other bound string throws, so
            // action_* events must set one of these or "none".
            string[] parts = actionCode.Split(new[] { ' ' }, 2);
            if (parts.Length == 0)
            {
                throw new InvalidOperationException();
            }
            string command = parts[0];
            string[] subparts = (parts.Length >= 2 ? parts[1].Split(' ') : null);
            switch (command)
            {
                case "jump_tag":
                    currentMenuFrameNumber = menuTags[subparts[0]];
                    MenuTimingProvider.Seek(currentMenuFrameNumber);
                    MenuTimingProvider.Play();
                    // Hook-up menu item lock status
                    isItemLocked = false;
                    break;
                case "transient_bgm":
                    TransientBGMCommand = parts[1];
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Only while a level is shown: it counts down the voice pause, ends it early on OK, Left
        /// or Right, and advances the text reveal time.
        /// </summary>
        private void UpdateBackground(float timeDifference, IInputProvider inputProvider)
        {
            if (LevelTimingProvider != null && DisplayLevel)
            {
                // For example, a 2.0 s pause at 1/60 s per tick ends after 120 ticks unless input
                // ends it earlier.
                if (VoicePauseTimeout > 0f)
                {
                    VoicePauseTimeout -= timeDifference;
                    // Ending the pause clears the voice and the text and restarts the level
                    // timeline.
                    if ((VoicePauseTimeout <= 0f) || inputProvider.OK || inputProvider.Left || inputProvider.Right)
                    {
                        CurrentVoice = "";
                        CurrentText = "";
                        LevelTimingProvider.Play();
                        VoicePauseTimeout = 0f;
                    }
                }
                // The text reveal clock advances only while the level is displayed, whether or not
                // a voice pause is active.
                TextDisplayTime += timeDifference;
            }
        }
        #endregion

        #region UPDATE CYCLE
        /// <summary>
        /// One tick: resume timelines when allowed, step the menu, background and level, build the
        /// DrawList, and then adopt any finished async loads. It returns false once the menu has
        /// ended.
        /// </summary>
        public bool Update(bool isReady)
        {
            # region Setup
            bool endReached = false;
            // The menu provider is paused again every tick while a background load is pending,
            // which undoes any Play issued by events or input meanwhile.
            if (loadingBackgroundAsync)
            {
                MenuTimingProvider.Pause();
            }
            // The resume block runs at most once per MergeAll: it needs the caller's isReady, a
            // loaded menu and no pending background load.
            if (isReady && pendingResources && CurrentMenu != null && !loadingBackgroundAsync)
            {
                pendingResources = false;
                if (loadingLevel)
                {
                    loadingLevel = false;
                }
                if (loadingBackground)
                {
                    loadingBackground = false;
                    BackgroundTimingProvider.Play();
                }
                // An external level load leaves the menu paused and uses up the flag.
                if (!ExternalLevelLoad)
                {
                    MenuTimingProvider.Play();
                }
                ExternalLevelLoad = false;
            }
            #endregion

            #region UPDATE DRAW INFO
            #region Menu
            FrameGraph currentMenuFrame = null;
            if (CurrentMenu != null)
            {
                endReached = UpdateMenuEvents(currentMenuFrameNumber, MenuTimingProvider.CurrentFrame);
                currentMenuFrame = CurrentMenu.Frames[currentMenuFrameNumber];
                UpdateMenu(InputProvider);
            }
            #endregion
            #region Background
            FrameGraph currentBackgroundFrame = null;
            if (CurrentBackground != null)
            {
                // Elapsed frames since last tick; a pause or a backward seek counts as 0, so no
                // time is spent on those ticks.
                int timeDifferenceInFrames = BackgroundTimingProvider.CurrentFrame - currentBackgroundFrameNumber;
                currentBackgroundFrameNumber = BackgroundTimingProvider.CurrentFrame;
                if (!BackgroundTimingProvider.IsPlaying)
                {
                    timeDifferenceInFrames = 0;
                }
                if (timeDifferenceInFrames < 0)
                {
                    timeDifferenceInFrames = 0;
                }
                // Assumes 60 background frames per second; for example, 3 frames give 0.05 s.
                float timeDifferenceInSeconds = timeDifferenceInFrames / 60.0f;
                currentBackgroundAnimationFrame = BackgroundTimingProvider.CurrentFrame / 15.0f;
                UpdateBackground(timeDifferenceInSeconds, InputProvider);
                // Background frames wrap around; with 240 frames, provider frame 250 shows frame
                // 10.
                currentBackgroundFrame = CurrentBackground.Frames[(currentBackgroundFrameNumber % CurrentBackground.Frames.Count)];
                // The GUI counters are updated only while a level exists, because they read from
                // PlayerState.
                if (CurrentLevel != null)
                {
                    guiState.Update(timeDifferenceInSeconds, PlayerState.Score, PlayerState.HiScore, PlayerState.Lives, practiceMode);
                }
            }
            #endregion
            #region Level
            FrameGraph currentLevelFrame = null;
            if (CurrentLevel != null)
            {
                // Passes the stored frame and the provider frame so that only events between them
                // are applied.
                bool shouldExitFromLevel = UpdateLevelEvents(currentLevelFrameNumber, LevelTimingProvider.CurrentFrame);
                if (shouldExitFromLevel)
                {
                    // In practice mode no score is saved and nothing is unlocked; otherwise the
                    // unlock level for the character only rises. With UnlockedKaede at 3,
                    // finishing level2_kaede keeps 3, while finishing level4_kaede sets 4.
                    if (!practiceMode)
                    {
                        PlayerState.SaveScore();
                        switch (CurrentLevelName)
                        {
                            case "level1_kaede":
                                Settings.UnlockedKaede = ((Settings.UnlockedKaede >= 1) ? Settings.UnlockedKaede : 1);
                                break;
                            case "level2_kaede":
                                Settings.UnlockedKaede = ((Settings.UnlockedKaede >= 2) ? Settings.UnlockedKaede : 2);
                                break;
                            case "level3_kaede":
                                Settings.UnlockedKaede = ((Settings.UnlockedKaede >= 3) ? Settings.UnlockedKaede : 3);
                                break;
                            case "level4_kaede":
                                Settings.UnlockedKaede = ((Settings.UnlockedKaede >= 4) ? Settings.UnlockedKaede : 4);
                                break;
                            case "level5_kaede":
                                Settings.UnlockedKaede = ((Settings.UnlockedKaede >= 5) ? Settings.UnlockedKaede : 5);
                                break;
                            case "level6_kaede":
                                Settings.UnlockedKaede = ((Settings.UnlockedKaede >= 6) ? Settings.UnlockedKaede : 6);
                                // Finishing a sixth level also stores the hi score before the
                                // general save below.
                                SaveHiScore();
                                break;
                            case "level1_sanae":
                                Settings.UnlockedSanae = ((Settings.UnlockedSanae >= 1) ? Settings.UnlockedSanae : 1);
                                break;
                            case "level2_sanae":
                                Settings.UnlockedSanae = ((Settings.UnlockedSanae >= 2) ? Settings.UnlockedSanae : 2);
                                break;
                            case "level3_sanae":
                                Settings.UnlockedSanae = ((Settings.UnlockedSanae >= 3) ? Settings.UnlockedSanae : 3);
                                break;
                            case "level4_sanae":
                                Settings.UnlockedSanae = ((Settings.UnlockedSanae >= 4) ? Settings.UnlockedSanae : 4);
                                break;
                            case "level5_sanae":
                                Settings.UnlockedSanae = ((Settings.UnlockedSanae >= 5) ? Settings.UnlockedSanae : 5);
                                break;
                            case "level6_sanae":
                                Settings.UnlockedSanae = ((Settings.UnlockedSanae >= 6) ? Settings.UnlockedSanae : 6);
                                SaveHiScore();
                                break;
                            case "level1_yuu":
                                Settings.UnlockedYuu = ((Settings.UnlockedYuu >= 1) ? Settings.UnlockedYuu : 1);
                                break;
                            case "level2_yuu":
                                Settings.UnlockedYuu = ((Settings.UnlockedYuu >= 2) ? Settings.UnlockedYuu : 2);
                                break;
                            case "level3_yuu":
                                Settings.UnlockedYuu = ((Settings.UnlockedYuu >= 3) ? Settings.UnlockedYuu : 3);
                                break;
                            case "level4_yuu":
                                Settings.UnlockedYuu = ((Settings.UnlockedYuu >= 4) ? Settings.UnlockedYuu : 4);
                                break;
                            case "level5_yuu":
                                Settings.UnlockedYuu = ((Settings.UnlockedYuu >= 5) ? Settings.UnlockedYuu : 5);
                                break;
                            case "level6_yuu":
                                Settings.UnlockedYuu = ((Settings.UnlockedYuu >= 6) ? Settings.UnlockedYuu : 6);
                                SaveHiScore();
                                break;
                        }
                        Settings.SaveScores();
                    }
                    // The menu continues from tagNext when one was set. Both tags are then
                    // emptied, so this path runs its jump only once.
                    if (tagNext != "")
                    {
                        currentMenuFrameNumber = menuTags[tagNext];
                        MenuTimingProvider.Seek(currentMenuFrameNumber);
                        MenuTimingProvider.Play();
                    }
                    tagDie = "";
                    tagNext = "";
                }
                else
                {
                    if (DisplayLevel)
                    {
                        // Preload is given the current frame number before that frame's data is
                        // read.
                        CurrentLevel.Preload(currentLevelFrameNumber);
                        currentLevelFrame = CurrentLevel.Frames[currentLevelFrameNumber];
                        // The player is simulated only while the level timeline plays, so it
                        // freezes during voice pauses and waits.
                        if ((PlayerState != null) && LevelTimingProvider.IsPlaying)
                        {
                            PlayerState.Update(currentLevelFrameNumber, InputProvider, currentLevelFrame.Bullets);
                            if (PlayerState.Collision)  // Died
                            {
                                QueuedForPlaySFX.Add("sfx_game_die");
                                // At zero lives, the hi score is saved and the score reset, and
                                // the menu jumps to tagDie, which must name a known tag at that
                                // point.
                                if (PlayerState.Lives <= 0)
                                {
                                    SaveHiScore();
                                    PlayerState.ResetScore();
                                    currentMenuFrameNumber = menuTags[tagDie];
                                    MenuTimingProvider.Seek(currentMenuFrameNumber);
                                    MenuTimingProvider.Play();
                                }
                            }
                            // Extend and MovedSound are cleared here after their effects, so each
                            // one plays a sound only once.
                            if (PlayerState.Extend) // Extend
                            {
                                PlayerState.Extend = false;
                                QueuedForPlaySFX.Add("sfx_game_extend");
                                guiState.DoExtend();
                            }
                            if (PlayerState.MovedSound) // Player moved
                            {
                                PlayerState.MovedSound = false;
                                QueuedForPlaySFX.Add("sfx_game_move");
                            }
                        }
                    }
                }
            }
            #endregion
            // Draws only once resources are settled and a menu exists; DrawList is null on other
            // ticks.
            if (isReady && !pendingResources && loadedMenu != null)
            {
                DrawList = GetDrawList(currentMenuFrame, currentLevelFrame, currentBackgroundFrame);
            }
            else
            {
                DrawList = null;
            }
            #endregion

            // Adoption runs after drawing, so a newly arrived menu or background is first stepped
            // next tick. Its MergeAll raises pendingResources, which blocks drawing until a tick
            // with isReady.
            FinishLoadingMenu();
            FinishLoadingBackground();

            return !endReached;
        }

        /// <summary>
        /// Builds the sprite and text list for the given frames; a null frame contributes nothing.
        /// Layers come from DrawList constants plus each item's own Layer offset.
        /// </summary>
        private DrawList GetDrawList(FrameGraph currentMenuFrame, FrameGraph currentLevelFrame, FrameGraph currentBackgroundFrame)
        {
            DrawList output = new DrawList();

            #region Menu
            // Menu overlays are drawn at animation time 0.
            if (currentMenuFrame != null)
            {
                foreach (Overlay overlayData in currentMenuFrame.Overlays)
                {
                    AnimationEntry animationEntry = textureData.GetAnimationEntry(overlayData.TypeID, overlayData.AnimationID, 0.0f);
                    output.AddSprite(DrawList.MenuLayer + overlayData.Layer, animationEntry, overlayData.Position, 0f, overlayData.Scaling, overlayData.Blend);
                }
            }
            #endregion
            #region Background
            if (currentBackgroundFrame != null)
            {
                // While a level is loaded, the background is drawn only once the level has moved
                // past frame 0.
                if ((CurrentLevel == null) || (currentLevelFrameNumber > 0))
                {
                    foreach (Sprite spriteData in currentBackgroundFrame.Sprites)
                    {
                        AnimationEntry animationEntry = textureData.GetAnimationEntry(spriteData.TypeID, spriteData.AnimationID, spriteData.Frame);
                        output.AddSprite(DrawList.BackgroundLayer + spriteData.Layer, animationEntry, spriteData.Position, spriteData.Rotation, spriteData.Scaling, spriteData.Blend);
                    }
                }
            }
            #endregion
            #region Level
            if ((DisplayLevel) && (currentLevelFrame != null))
            {
                // Without a player, -1000 leaves almost every bullet above it, so those bullets
                // take BulletLayer.
                float playerPositionY = -1000f;

                if (PlayerState != null)
                {
                    AnimationEntry rectanglePlayer = textureData.GetAnimationEntry(TextureInfo.GetObjectID(PlayerState.Type), TextureInfo.GetAnimationID(PlayerState.Animation), currentBackgroundAnimationFrame);

                    output.AddSprite(DrawList.PlayerLayer, rectanglePlayer, PlayerState.Position, PlayerState.Rotation, PlayerState.Scaling, PlayerState.Blend);
                    playerPositionY = PlayerState.Position.Y;

                    // The explosion uses guiState's explosion template, with PlayerState's own
                    // position and time.
                    if (PlayerState.ExplosionEnabled)
                    {
                        AnimationEntry rectangleExplosion = textureData.GetAnimationEntry(guiState.explosion.TypeID, guiState.explosion.AnimationID, PlayerState.ExplosionTime);

                        output.AddSprite(4.1f, rectangleExplosion, PlayerState.ExplosionPosition, guiState.explosion.Rotation, guiState.explosion.Scaling, guiState.explosion.Blend);
                    }
                }

                foreach (Enemy enemyData in currentLevelFrame.Enemies)
                {
                    if (enemyData.Enabled)
                    {
                        AnimationEntry rectangleEnemy = textureData.GetAnimationEntry(enemyData.TypeID, enemyData.AnimationID, currentBackgroundAnimationFrame);

                        output.AddSprite(DrawList.EnemyLayer, rectangleEnemy, enemyData.Position, enemyData.Rotation, enemyData.Scaling, enemyData.Blend);
                    }
                }

                // Bullets above the player's Y go on BulletLayer; the rest go on the fixed 4.2
                // layer.
                foreach (Bullet bulletData in currentLevelFrame.Bullets)
                {
                    AnimationEntry rectangleBullet = textureData.GetAnimationEntry(bulletData.TypeID, bulletData.AnimationID, bulletData.Frame);

                    if(bulletData.Position.Y > playerPositionY) {
                        output.AddSprite(DrawList.BulletLayer, rectangleBullet, bulletData.Position, bulletData.Rotation, bulletData.Scaling, bulletData.Blend);
                    }
                    else
                    {
                        output.AddSprite(4.2f, rectangleBullet, bulletData.Position, bulletData.Rotation, bulletData.Scaling, bulletData.Blend);
                    }
                }

                foreach (Sprite spriteData in currentLevelFrame.Sprites)
                {
                    AnimationEntry animationEntry = textureData.GetAnimationEntry(spriteData.TypeID, spriteData.AnimationID, spriteData.Frame);

                    output.AddSprite(DrawList.BackgroundLayer + spriteData.Layer, animationEntry, spriteData.Position, spriteData.Rotation, spriteData.Scaling, spriteData.Blend);
                }

                foreach (Overlay overlayData in currentLevelFrame.Overlays)
                {
                    // Tutorial overlays are skipped unless showTutorial is set; all other overlays
                    // are always drawn.
                    if ((overlayData.TypeID != tutorialObject) || showTutorial)
                    {
                        AnimationEntry animationEntry = textureData.GetAnimationEntry(overlayData.TypeID, overlayData.AnimationID, 0f);

                        output.AddSprite(DrawList.OverlayLayer + overlayData.Layer, animationEntry, overlayData.Position, 0f, overlayData.Scaling, overlayData.Blend);
                    }
                }

                // PlayerState is read here without a null check, so it must exist whenever the
                // level is displayed.
                if (PlayerState.MovementEnabled)
                {
                    foreach (GUIState.GUIItem guiItem in guiState.GUIItems)
                    {
                        AnimationEntry animationEntry = textureData.GetAnimationEntry(guiItem.TypeID, guiItem.AnimationID, 0f);

                        output.AddSprite(DrawList.GUILayer, animationEntry, guiItem.Position, guiItem.Rotation, guiItem.Scaling, guiItem.Blend);
                    }
                }

                // Shows only the characters revealed so far, with the font and the fixed placement
                // values given.
                output.AddText(CurrentText.Substring(0, TextDisplayCharacters),
                               DrawList.TextLayer, fontMapping, fontTextureID,
                               -465f, -255f, 38f, -9f, -1
                );
            }
            #endregion

            return output;
        }
        #endregion

        /// <summary>
        /// Reacts to a menu element such as "practice_kaede_level3", split at the first underscore
        /// into the mode and the item; input without an underscore does nothing.
        /// </summary>
        private void SetElementType(string elementType)
        {
            string[] parts = elementType.Split(new[] { '_' }, 2);
            if (parts.Length >= 2)
            {
                // For "practice" and "start", PlayerState must exist, because the score is reset
                // first.
                if (parts[0] == "practice")
                {
                    PlayerState.ResetScore();
                    practiceMode = true;
                    switch (parts[1])
                    {
                        case "kaede_level1":
                            isItemLocked = (Settings.UnlockedKaede < 1);
                            break;
                        case "kaede_level2":
                            isItemLocked = (Settings.UnlockedKaede < 2);
                            break;
                        case "kaede_level3":
                            isItemLocked = (Settings.UnlockedKaede < 3);
                            break;
                        case "kaede_level4":
                            isItemLocked = (Settings.UnlockedKaede < 4);
                            break;
                        case "kaede_level5":
                            isItemLocked = (Settings.UnlockedKaede < 5);
                            break;
                        case "kaede_level6":
                            isItemLocked = (Settings.UnlockedKaede < 6);
                            break;
                        case "sanae_level1":
                            isItemLocked = (Settings.UnlockedSanae < 1);
                            break;
                        case "sanae_level2":
                            isItemLocked = (Settings.UnlockedSanae < 2);
                            break;
                        case "sanae_level3":
                            isItemLocked = (Settings.UnlockedSanae < 3);
                            break;
                        case "sanae_level4":
                            isItemLocked = (Settings.UnlockedSanae < 4);
                            break;
                        case "sanae_level5":
                            isItemLocked = (Settings.UnlockedSanae < 5);
                            break;
                        case "sanae_level6":
                            isItemLocked = (Settings.UnlockedSanae < 6);
                            break;
                        case "yuu_level1":
                            isItemLocked = (Settings.UnlockedYuu < 1);
                            break;
                        case "yuu_level2":
                            isItemLocked = (Settings.UnlockedYuu < 2);
                            break;
                        case "yuu_level3":
                            isItemLocked = (Settings.UnlockedYuu < 3);
                            break;
                        case "yuu_level4":
                            isItemLocked = (Settings.UnlockedYuu < 4);
                            break;
                        case "yuu_level5":
                            isItemLocked = (Settings.UnlockedYuu < 5);
                            break;
                        case "yuu_level6":
                            isItemLocked = (Settings.UnlockedYuu < 6);
                            break;
                        default:
                            break;
                    }
                }
                else if (parts[0] == "start")
                {
                    PlayerState.ResetScore();
                    practiceMode = false;
                    showTutorial = false;
                    // The tutorial is shown only on a fresh save, where all three unlock counts
                    // are still 0.
                    if ((Settings.UnlockedKaede == 0) && (Settings.UnlockedSanae == 0) && (Settings.UnlockedYuu == 0))
                    {
                        showTutorial = true;
                    }
                }
                else if (parts[0] == "music")
                {
                    // The maximum unlock count decides how many music items are open.
                    int maximum = 0;
                    if (Settings.UnlockedKaede > maximum)
                    {
                        maximum = Settings.UnlockedKaede;
                    }
                    if (Settings.UnlockedSanae > maximum)
                    {
                        maximum = Settings.UnlockedSanae;
                    }
                    if (Settings.UnlockedYuu > maximum)
                    {
                        maximum = Settings.UnlockedYuu;
                    }
                    // Items up to one past the best progress are open; for example, a maximum of 3
                    // opens items 1–4. Reaching 6 gives 7, which becomes 8.
                    int highestOpenItem = maximum + 1;
                    if (highestOpenItem >= 7)
                    {
                        highestOpenItem = 8;
                    }

                    // With all three characters at 6 or above, item 9 opens as well.
                    if ((Settings.UnlockedKaede >= 6) && (Settings.UnlockedSanae >= 6) && (Settings.UnlockedYuu >= 6))
                    {
                        highestOpenItem = 9;
                    }

                    int itemNumber;
                    // A non-numeric item leaves isItemLocked unchanged.
                    if (int.TryParse(parts[1], out itemNumber))
                    {
                        isItemLocked = (highestOpenItem < itemNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the higher of the current and the stored score for known characters, then saves
        /// the scores in every case.
        /// </summary>
        private void SaveHiScore()
        {
            switch (PlayerState.Type)
            {
                case "kaede":
                    Settings.HiScoreKaede = (PlayerState.Score > Settings.HiScoreKaede) ? PlayerState.Score : Settings.HiScoreKaede;
                    break;
                case "sanae":
                    Settings.HiScoreSanae = (PlayerState.Score > Settings.HiScoreSanae) ? PlayerState.Score : Settings.HiScoreSanae;
                    break;
                case "yuu":
                    Settings.HiScoreYuu = (PlayerState.Score > Settings.HiScoreYuu) ? PlayerState.Score : Settings.HiScoreYuu;
                    break;
            }
            Settings.SaveScores();
        }


        #region Internals
        /// <summary>
        /// Static, so all GameState instances share this one generator for jump_tag_random.
        /// </summary>
        static Random randomSource = new Random();
        #endregion
    }

}
