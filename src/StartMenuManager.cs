using System.Collections;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FMODUnity;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using UnityEngine.InputSystem;

/// <summary>
/// Manager for the start menu window.
/// </summary>
public class StartMenuManager : MonoBehaviour
{
    // Logic for playing splash screens once
    public static bool PlayedSplashScreen;

    /// <summary>
    /// Both splash videos are always cleared, but only one is shown: the low-res one below 1500 px
    /// width.
    /// </summary>
    [Header("Splash Screen")]
    [SerializeField] private VideoPlayer HumbleSplash;
    [SerializeField] private VideoPlayer WeltarelSplash;
    [SerializeField] private VideoPlayer WeltarelSplashLowRes;
    [SerializeField] private RawImage HumbleDisplay;
    [SerializeField] private RawImage WeltarelDisplay;
    [SerializeField] private RawImage WeltarelDisplayLowRes;
    [SerializeField] private Image FMODLogo;
    [SerializeField] private Image splashBackground;

    [Header("Start Menu")]
    [SerializeField] private CanvasGroup buttonCanvas;
    [SerializeField] private CanvasGroup saveSlotsCanvas;
    [SerializeField] private StartMenuButton startGameButton;
    [SerializeField] private StartMenuButton settingsButton;
    [SerializeField] private StartMenuButton[] saveSlotButtons;

    private bool startingSession;
    private bool hasSavedGame;

    private GameObject buttonBeforeModal;
    
    /// <summary>
    /// A new menu instance always starts able to begin a session.
    /// </summary>
    void Awake()
    {
        this.startingSession = false;
    }

    void Start()
    {
        // Play splash screen once
        if (!PlayedSplashScreen)
        {
            // The flag is static, so it survives scene reloads and the splash plays once per
            // process run.
            StartCoroutine(PlaySplashScreen());
        }
        UIManager.Instance.ToggleOnScreenUI(false, false);
        
        Init();

        // Init reruns on a language change to refresh the localized texts. It is unsubscribed in
        // OnDestroy.
        GeneralSettingsManager.OnChangedLanguage += this.Init;
    }

    private void OnDestroy()
    {
        GeneralSettingsManager.OnChangedLanguage -= this.Init;
    }
    
    private void LateUpdate()
    {
        // Checked every frame, so the menu buttons stay inert for as long as the settings window
        // is open.
        this.buttonCanvas.interactable = !UIManager.Instance.PauseMenu.Settings.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// If the current slot is empty, the lowest-index slot with a save becomes current. For
    /// example, with current slot 2 empty and slots 1 and 3 saved, slot 1 becomes current.
    /// </summary>
    private void Init()
    {
        // Check if save slot has saves
        hasSavedGame = SaveSystem.HasSavedGameInSlot(GameManager.Instance.currentSaveSlot);
        for (int i = 0; i < saveSlotButtons.Length; i++)
        {
            bool hasSave = SaveSystem.HasSavedGameInSlot(i);
            if (hasSave && !hasSavedGame)
            {
                // Used to know which save is the latest
                hasSavedGame = true;
                GameManager.Instance.currentSaveSlot = i;
            }

            // Init checks slot i, but SetSaveSlot reads the slot from the sibling index. So array
            // order must match sibling order.
            SetSaveSlot(saveSlotButtons[i], hasSave);
        }

        // Change start game button text and behaviour based on if there's a save
        startGameButton.MainText.text = hasSavedGame ? DialogueManager.GetLocalizedText("Continue_Game_Text") : DialogueManager.GetLocalizedText("New_Game_Text");
        // isContinue makes it read currentSaveSlot, which Init has just settled.
        SetSaveSlot(startGameButton, hasSavedGame, isContinue: true);

        // Select Start button
        if (!UIManager.Instance.PauseMenu.Settings.gameObject.activeInHierarchy)
        {
            // Focus is left alone while settings are open, so it is not taken from that window.
            EventSystem.current.SetSelectedGameObject(startGameButton.gameObject);
        }
    }

    /// <summary>
    /// Updates save slot information.
    /// </summary>
    /// <param name="button">The button to update.</param>
    /// <param name="hasSave">If the save slot has a save.</param>
    /// <param name="isContinue">If the button is to continue the game from the last save.</param>
    private void SetSaveSlot(StartMenuButton button, bool hasSave, bool isContinue = false)
    {
        if (button.DeleteButton != null)
        {
            // Check if save is not null after enable delete button
            button.DeleteButton.onClick.RemoveAllListeners();
            // Init runs again after language changes and deletes. Clearing first stops a click
            // from firing several stacked delete handlers.
            button.DeleteButton.onClick.AddListener(() => OnDeleteSave(button.transform.GetSiblingIndex()));

            if (!button.OnSelectSFX.IsNull)
            {
                button.DeleteButton.onClick.AddListener(() =>
                {
                    // Play sound if the music is already playing
                    if (PlayedSplashScreen)
                    {
                        RuntimeManager.PlayOneShot(button.OnSelectSFX);
                    }
                });
            }
        }

        EssentialData essentialsSaveData = null;
        if (hasSave)
        {
            // Continue button skips saveSlot Index for the previous saveSlot in game
            int saveSlot = isContinue ? GameManager.Instance.currentSaveSlot : button.transform.GetSiblingIndex();
            // If the button has an associated save, get essential data
            essentialsSaveData = SaveSystem.Deserialize<EssentialData>(SaveSystem.storer.RetrieveSavedGameData(saveSlot).GetData("ESSENTIAL_DATA"));
        }

        // Reactivated every time, because an earlier call on a Continue button may have hidden it.
        button.SubtextText.gameObject.SetActive(true);
        if (essentialsSaveData != null)
        {
            // For playTime 3725 s, hours is 1 and minutes is 2, giving "01:02". Seconds are
            // dropped, and 100 hours or more prints three digits.
            int hours = Mathf.FloorToInt(essentialsSaveData.playTime / 3600f);
            int minutes = Mathf.FloorToInt((essentialsSaveData.playTime - (hours * 3600)) / 60f);
            button.SubtextText.text = essentialsSaveData.playerName + " - " + (hours < 10 ? "0" + hours : hours.ToString()) + ":" + (minutes < 10 ? "0" + minutes : minutes.ToString());
        }
        else
        {
            // if there's no save, it is a new game
            button.SubtextText.text = DialogueManager.GetLocalizedText("New_Game_Text");
            // Only enable the subtext if it is not a "Continue" button
            button.SubtextText.gameObject.SetActive(!isContinue);
        }
    }

    #region Responsive UI

    #region Start Options buttons

    /// <summary>
    /// Opens the settings window.
    /// </summary>
    public void OnSettings()
    {
        // Like the other menu actions, this is ignored until the splash sequence has finished.
        if (!PlayedSplashScreen)
        {
            return;
        }
        UIManager.Instance.PauseMenu.Settings.OpenUI();
    }

    /// <summary>
    /// Opens the save slots menu or goes back to start menu.
    /// </summary>
    public void ChangeStartMenuWindow()
    {
        if (!PlayedSplashScreen || EventSystem.current.currentSelectedGameObject == null)
        {
            return;
        }
        
        // Make sure the button deselects before disabling them to avoid trigger a Null Exception
        StartMenuButton currentButton = EventSystem.current.currentSelectedGameObject.GetComponent<StartMenuButton>();
        if (currentButton == null)
        {
            currentButton = EventSystem.current.currentSelectedGameObject.GetComponentInParent<StartMenuButton>();

        }
        
        if (currentButton == null)
        {
            return;
        }
        
        // Deselect before its canvas is disabled below.
        currentButton.OnDeselect(null);

        // True means the save slots are showing, so the toggle goes back to the main buttons.
        bool saveSlotsShowing = saveSlotsCanvas.gameObject.activeInHierarchy;

        buttonCanvas.gameObject.SetActive(saveSlotsShowing);
        saveSlotsCanvas.gameObject.SetActive(!saveSlotsShowing);
        // saveSlotButtons must hold at least one entry.
        EventSystem.current.SetSelectedGameObject(saveSlotsShowing ? startGameButton.gameObject : saveSlotButtons[0].gameObject);
    }

    #endregion

    #region Save System
    
    /// <summary>
    /// Loads the game from the given save slot.
    /// </summary>
    /// <param name="slotNumber">The save slot to load from.</param>
    public void LoadFromSaveSlot(int slotNumber)
    {
        // startingSession is never cleared after this, so only the first load request of this menu
        // instance is acted on.
        if (startingSession || !PlayedSplashScreen)
        {
            return;
        }
        
        startingSession = true;
        EventSystem.current.SetSelectedGameObject(null);

        // if it's coming from the top button with 'Continue', we don't need to take a save slot from the UI as it has been taken already
        if (slotNumber >= 0)
        {
            GameManager.Instance.currentSaveSlot = slotNumber;
        }
        
        // Kept on SceneHandler so the next scene can restore the same control scheme.
        SceneHandler.LastControlScheme = GameManager.Instance.InputHandler.currentControlScheme;
        SceneHandler.loadingFrom = SaveSystem.HasSavedGameInSlot(GameManager.Instance.currentSaveSlot) ? SceneHandler.LoadingFrom.LOADGAME : SceneHandler.LoadingFrom.NEWGAME;
        
        if (SceneHandler.loadingFrom == SceneHandler.LoadingFrom.NEWGAME)
        {
            SaveSystem.RestartGame(SceneHandler.Scene.Intro_Harbor.ToString());
            GameManager.Instance.OnRestartGame();
        }
        else
        {
            SaveSystem.ResetGameState();
            // Subscribed before LoadFromSlot so the event is caught even if it fires during that
            // call.
            SaveSystem.saveDataApplied += LoadGameOnSaveDataApplied;
            SaveSystem.LoadFromSlot(GameManager.Instance.currentSaveSlot);
        }
        
        // We need to save settings for colors when loading a game
        UIManager.Instance.PauseMenu.Settings.generalSettings.RecordSettingsData();
    }

    /// <summary>
    /// Loads the game scene after the save file has been applied.
    /// </summary>
    private void LoadGameOnSaveDataApplied()
    {
        // Removed first so one load runs this handler only once.
        SaveSystem.saveDataApplied -= LoadGameOnSaveDataApplied;
        
        GameManager.Instance.sessionStartTime = Time.unscaledTime;

        var essentialData = SaveSystem.Deserialize<EssentialData>(SaveSystem.currentSavedGameData.GetData("ESSENTIAL_DATA")) ;

        UIManager.Instance.ToggleOnScreenUI(true, false);
        GameManager.Instance.StartGame(essentialData);

        // In case there's no scene saved, load based on save data from first night completed, if not first time loading from village, load village
        string startingScene = essentialData.savedScene;
        if (string.IsNullOrEmpty(startingScene))
        {
            startingScene = SaveSystem.Deserialize<WorldMapData>(SaveSystem.currentSavedGameData.GetData("MAP")).isCampSetup ? SceneHandler.Scene.PlayerCamp.ToString() : SceneHandler.Scene.PlayerVillage.ToString();
        }

        // Every field whose title starts with "Display Name" is pushed into Lua for each
        // non-player actor.
        foreach (var actorData in DialogueManager.masterDatabase.actors)
        {
            if (actorData.IsPlayer)
            {
                continue;
            }
            
            string actorName = actorData.Name;

            foreach (var field in actorData.fields)
            {
                if (field.title.StartsWith("Display Name"))
                {
                    DialogueLua.SetActorField(actorName, field.title, field.value);
                }
            }
        }

        // The scene load comes last, after game state, UI and Lua fields are set.
        SceneHandler.Load(startingScene);
    }

    /// <summary>
    /// Pops a modal window when the player tries to delete a save.
    /// </summary>
    /// <param name="saveSlot">The save slot that is linked with this button.</param>
    public void OnDeleteSave(int saveSlot)
    {
        // Pop a modal window asking for a confirmation before deleting the save

        buttonBeforeModal = EventSystem.current.currentSelectedGameObject;

        string title = DialogueManager.GetLocalizedText("Override_Save_Text");
        // Events and button texts are matched by position: Confirm first, then Cancel. onCancel
        // has no listeners, so it only closes the modal.
        UnityEvent onConfirm = new UnityEvent();
        UnityEvent onCancel = new UnityEvent();

        onConfirm.AddListener(() =>
        {
            SaveSystem.DeleteSavedGameInSlot(saveSlot);
            ResetFirstWindow();
            // Selects the parent of the remembered object, meaning the slot that owns the delete
            // button.
            EventSystem.current.SetSelectedGameObject(buttonBeforeModal.transform.parent.gameObject);
        });
        UnityEvent[] voidActions = new[] { onConfirm, onCancel };

        string[] buttonsText = { DialogueManager.GetLocalizedText("Confirm_Text"), DialogueManager.GetLocalizedText("Cancel_Text") };
        
        UIManager.Instance.ShowModalWindow(ModalWindow.Layout.Vertical, "", null, title, voidActions, buttonsText, true);
    }

    /// <summary>
    /// Resets first window after clearing all saved games (only occurs after deleting last save game).
    /// </summary>
    private void ResetFirstWindow()
    {
        hasSavedGame = false;
        
        // Rebuilds every slot, and may move currentSaveSlot to another remaining save.
        Init();
    }

    #endregion

    /// <summary>
    /// Closes game by killing the process. Unless on Editor of course.
    /// </summary>
    public void OnQuit()
    {
        if (!PlayedSplashScreen)
        {
            return;
        }
        // In the editor nothing happens. In a build the process ends at once, without Unity's quit
        // sequence.
        if (!Application.isEditor)
        {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
    }

    /// <summary>
    /// Handles canceling window on controller Cancel.
    /// </summary>
    /// <param name="value">The InputValue used for Cancel input.</param>
    private void OnCancel(InputValue value)
    {
        if (value.isPressed)
        {
            // Don't want to catch button down, only button up
            return;
        }
        
        CancelWindow();
    }

    /// <summary>
    /// Handles canceling window on controller Pause.
    /// </summary>
    /// <param name="value">The InputValue used for Pause input.</param>
    private void OnPause(InputValue value)
    {
        CancelWindow();
    }
    
    /// <summary>
    /// Handles canceling the current window for controller support.
    /// </summary>
    private void CancelWindow()
    {
        // Checked in this order, and only the first open window is closed per press.
        if (UIManager.Instance.PauseMenu.Settings.gameObject.activeInHierarchy)
        {
            // settings window is opened
            UIManager.Instance.PauseMenu.Settings.CloseUI();
            EventSystem.current.SetSelectedGameObject(settingsButton.gameObject);
        }
        else if (saveSlotsCanvas.gameObject.activeInHierarchy)
        {
            // Only overriding try will be open, other will never happen
            ChangeStartMenuWindow();
        }
        else if (UIManager.Instance.ModalWindow.gameObject.activeInHierarchy)
        {
            // modal window is opened
            UIManager.Instance.ModalWindow.CloseUI();
            EventSystem.current.SetSelectedGameObject(buttonBeforeModal);
        }
    }
    
    #endregion

    #region Splash Screen

    /// <summary>
    /// Plays the splash screen effect.
    /// </summary>
    /// <returns></returns>
    private IEnumerator PlaySplashScreen()
    {
        // Input stays off until the whole coroutine has finished.
        GameManager.Instance.InputHandler.DeactivateInput();
        if (GameManager.Instance.InputHandler.currentControlScheme == "Keyboard")
        {
            Cursor.visible = false;
        }

        splashBackground.gameObject.SetActive(true);
        
        // Remove the remnants from previous opening
        ClearRenderTexture(HumbleSplash.targetTexture);
        ClearRenderTexture(WeltarelSplash.targetTexture);
        ClearRenderTexture(WeltarelSplashLowRes.targetTexture);
        
        // Let UI initialize
        yield return new WaitForEndOfFrame();
        
        // Play Humble splash screen
        HumbleDisplay.color = new Color(1, 1, 1, 0);
        HumbleSplash.Prepare();
        
        // Turn off other logo for low res one if needed
        bool isLowRes = Camera.main.scaledPixelWidth <= 1500;
        WeltarelSplash.gameObject.SetActive(!isLowRes);
        WeltarelSplashLowRes.gameObject.SetActive(isLowRes);
        RawImage realWeltarelDisplay = isLowRes ? WeltarelDisplayLowRes : WeltarelDisplay;
        
        // Hide all before we need them
        realWeltarelDisplay.color = new Color(1, 1, 1, 0);
        FMODLogo.color = new Color(1, 1, 1, 0);
        
        // prepare the video clip
        if (isLowRes)
        {
            WeltarelSplashLowRes.Prepare();
        }
        else
        {
            WeltarelSplash.Prepare();
        }

        // Apart from video playback, the fixed waits add up to 7.25 s: two 0.125 s fade-ins, two
        // 1.5 s fade-outs, 3.5 s for the FMOD logo and 0.5 s for the background.
        float timeToDisappear = 1.5f;
        float timeToAppear = 0.125f;

        // Display logo
        HumbleDisplay.DOFade(1, timeToAppear);
        yield return new WaitForSeconds(timeToAppear);
        
        // Play sound
        // This audio event is set to be un-deferred
        RuntimeManager.PlayOneShot("event:/UI/Logos/Humble Logo Animation");

        HumbleSplash.Play();
        // Gives playback time to start before isPlaying is polled, so the wait below does not end
        // at once.
        yield return new WaitForSeconds(0.5f);

        // Wait until it finishes
        yield return new WaitUntil(() => !HumbleSplash.isPlaying);

        HumbleDisplay.DOFade(0, timeToDisappear);
        yield return new WaitForSeconds(timeToDisappear);
        HumbleSplash.Stop();

        float bgTime = isLowRes ? (float)WeltarelSplashLowRes.clip.length : (float)WeltarelSplash.clip.length;
        
        // Play logo
        realWeltarelDisplay.DOFade(1, timeToAppear);
        yield return new WaitForSeconds(timeToAppear);
        
        // Play sound
        RuntimeManager.PlayOneShot("event:/UI/Logos/Weltarel Logo Animation");
        if (isLowRes)
        {
            WeltarelSplashLowRes.Play();
        }
        else
        {
            WeltarelSplash.Play();
        }
        
        // Waits for the full clip length counted from Play.
        yield return new WaitForSeconds(bgTime);

        // Fade vid to transparent
        realWeltarelDisplay.DOFade(0, timeToDisappear);
        yield return new WaitForSeconds(timeToDisappear);
        
        // Fade in FMOD Logo
        FMODLogo.DOFade(1, 1f);
        // A 1 s fade-in, then the logo is held for the remaining 2 s.
        yield return new WaitForSeconds(3f);
        
        // Fade out FMOD Logo
        FMODLogo.DOFade(0, 0.5f);
        yield return new WaitForSeconds(0.5f);
        
        // Fade out background
        splashBackground.DOFade(0, 0.5f);
        yield return new WaitForSeconds(0.5f);

        splashBackground.gameObject.SetActive(false);
        
        // Only play it once
        PlayedSplashScreen = true;
        
        GameManager.Instance.InputHandler.ActivateInput();
        if (GameManager.Instance.InputHandler.currentControlScheme == "Keyboard")
        {
            Cursor.visible = true;
        }
    }

    /// <summary>
    /// Clears a render texture.
    /// </summary>
    /// <param name="renderTexture">The render texture to clear.</param>
    private static void ClearRenderTexture(RenderTexture renderTexture)
    {
        // The previous active target is restored so later rendering is unaffected. GL.Clear wipes
        // depth and colour to transparent.
        var previousRenderTexture = RenderTexture.active;
        RenderTexture.active = renderTexture;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = previousRenderTexture;
    }
    
    #endregion
}
