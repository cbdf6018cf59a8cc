/*
 * Runs the in-game pause window: opening it stops game time, frees the cursor, dims the screen and
 * sizes its background to how many menu buttons are active. Closing it restores these, unless it
 * closed because the settings or codex window opened from it; then the dimming stays and the
 * button used is remembered so focus can return there. OnEnable and OnDisable share a pending flag
 * so the saved cursor mode survives a trip through those child windows. The buttons also lead to
 * quit and return-to-start confirmation dialogs, and the start-menu path resets saved state before
 * loading the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FMODUnity;
using UnityEngine.EventSystems;

public class PauseMenuManager : SimpleUIWindow
{
    #region Exposed Variables
    [SerializeField] private FMODUnity.EventReference OnHighlightSFX;

    [Space]
    [SerializeField] private Transform buttonWindowParent;

    [SerializeField] private Image pauseMenuBackground;
    [SerializeField] private Sprite pauseMenuLarge;
    [SerializeField] private Sprite pauseMenuSmall;

    [SerializeField] private Vector3 pauseMenuLargePos;
    [SerializeField] private Vector3 pauseMenuSmallPos;

    [Space]
    [SerializeField] private SettingsWindowManager settings;
    [SerializeField] private CodexManager codex;
    [SerializeField] private StatusHelpWindow statusHelpWindow;
    public SettingsWindowManager Settings => settings;
    public CodexManager Codex => codex;

    [Space]
    [SerializeField] private Image blackBackground;

    [SerializeField] private float blackBackgroundFade = .45f;
    #endregion

    #region Private Variables
    private GameObject lastClickedButton, lastSelectedButton;
    private Sequence backgroundFading;

    private CursorLockMode lastCursorMode;
    private bool cursorRestorePending;
    #endregion

    #region UISimpleWindow functions
    public override void OpenUI()
    {
        gameObject.SetActive(true);

        // Counts only buttons active in the hierarchy, so hidden options shrink the menu.
        int activeButtonCount = 0;
        foreach (Transform child in buttonWindowParent)
        {
            if (child.gameObject.activeInHierarchy)
                activeButtonCount++;
        }
        // For example, three active buttons give the small sprite and position, while four or more
        // give the large ones.
        bool isSmall = activeButtonCount < 4;
        pauseMenuBackground.sprite = isSmall ? pauseMenuSmall : pauseMenuLarge;
        // The background is drawn at three times the sprite's pixel size, so a 100x60 sprite
        // becomes 300x180.
        pauseMenuBackground.rectTransform.sizeDelta = pauseMenuBackground.sprite.rect.size * 3f;
        // Stores the chosen position as the default as well, so the base window's animation works
        // from the resized layout.
        defaultAnchoredPos = pauseMenuBackground.rectTransform.anchoredPosition = isSmall ? pauseMenuSmallPos : pauseMenuLargePos;

        base.OpenUI();
        statusHelpWindow.ShowWindow();
        FadeBlackBackground(true);
    }
    public override void CloseUI()
    {
        // A child window counts as closed if it is inactive or already closing.
        bool settingsAndCodexClosed = (settings.Closing || !settings.gameObject.activeInHierarchy) && (codex.Closing || !codex.gameObject.activeInHierarchy);
        // Remembers the selected button only when a child window is open, so
        // SelectLastClickedButton can restore focus after it closes.
        lastClickedButton = settingsAndCodexClosed ? null : EventSystem.current.currentSelectedGameObject;
        statusHelpWindow.CloseWindow();
        // With a child window open, the screen stays dimmed and paused and the close sound is
        // skipped.
        if(settingsAndCodexClosed)
        {
            FadeBlackBackground(false);
            if (!OnCloseSFX.IsNull)
                RuntimeManager.PlayOneShot(OnCloseSFX);
        }

        // The dimming and sound above still happen on the first frame; only the slide-out is
        // skipped.
        if (firstFrame)
            return;

        if (GameManager.Instance.DebugMode)
            Debug.Log("closing " + firstFrame);

        animationSequence?.Kill();
        EventSystem.current.SetSelectedGameObject(null);
        CloseAnimation();
        Closing = true;
    }

    protected override void OnEnable()
    {
        defaultAnchoredPos = (transform as RectTransform).anchoredPosition;
        base.OnEnable();
        Time.timeScale = 0f;

        // Saves the cursor mode only if no restore is pending; otherwise reopening after settings
        // or codex would record the unlocked cursor as the one to restore.
        if (!cursorRestorePending)
            lastCursorMode = Cursor.lockState;
        cursorRestorePending = true;
        Cursor.lockState = CursorLockMode.None;
    }

    protected override void OnDisable()
    {
        // The UI state and cursor are reset only when no child window is active, so a handoff to
        // settings or codex keeps the game paused.
        if(!settings.gameObject.activeInHierarchy && !codex.gameObject.activeInHierarchy)
        {
            UIManager.Instance.State = UIManager.UIState.NONE;
            UIManager.Instance.CurrentWindow = null;
            Cursor.lockState = lastCursorMode;
            cursorRestorePending = false;
        }
    }
    #endregion

    protected override void LateUpdate()
    {
        // Only selections whose grandparent is this window trigger the highlight sound.
        if (EventSystem.current.currentSelectedGameObject == null || EventSystem.current.currentSelectedGameObject.transform.parent.parent != transform)
            return;

        if (EventSystem.current.currentSelectedGameObject != lastSelectedButton)
        {
            lastSelectedButton = EventSystem.current.currentSelectedGameObject;
            if (!OnHighlightSFX.IsNull)
                RuntimeManager.PlayOneShot(OnHighlightSFX);
        }
    }

    public void FadeBlackBackground(bool show)
    {
        // Stops any running fade so two fades never compete for the same alpha.
        backgroundFading?.Kill();
        // Unscaled updates let the fade run even though the time scale is zero while paused.
        backgroundFading = DOTween.Sequence().SetUpdate(true);

        Time.timeScale = show ? 0 : 1;

        // Starts from the opposite end of the fade so it always runs in full, from zero up to the
        // configured alpha or back down.
        blackBackground.color = new Color(0, 0, 0, show ? 0 : blackBackgroundFade);
        backgroundFading.Append(blackBackground.DOFade(show ? blackBackgroundFade : 0, .25f));
        // Sets the final alpha once the fade completes.
        backgroundFading.OnComplete(() => blackBackground.color = new Color(0, 0, 0, show ? blackBackgroundFade : 0));
    }

    #region Animate Open/Close
    protected override void OpenAnimation()
    {
        VerticalSlideDown(transform as RectTransform, true);
    }

    protected override void CloseAnimation()
    {
        VerticalSlideUp(transform as RectTransform, false);
    }
    #endregion

    #region Public Functions
    public override void FirstFrameSetup()
    {
        base.FirstFrameSetup();
        // Gives controller navigation a starting point: the first Button found under this window.
        EventSystem.current.SetSelectedGameObject(transform.GetComponentInChildren<Button>().gameObject);
    }
    public void SelectLastClickedButton()
    {
        // Falls back to the first child when no button was remembered.
        EventSystem.current.SetSelectedGameObject(lastClickedButton != null ? lastClickedButton : transform.GetChild(0).gameObject);
    }

    public void OnOpenSettings()
    {
        // Settings is opened before CloseUI so CloseUI sees it as active, keeping the dimming and
        // remembering this button.
        settings.OpenUI();
        CloseUI();
        RuntimeManager.PlayOneShot("event:/UI/Codex & Settings/CS Select");
    }

    public void OnOpenCodex()
    {
        // Same order as settings, for the same reason.
        codex.OpenUI();
        CloseUI();
        RuntimeManager.PlayOneShot("event:/UI/Codex & Settings/CS Select");
    }

    public void OnQuit()
    {
        string question = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Quit_Application_Text");
        UnityEngine.Events.UnityEvent onConfirm = new UnityEngine.Events.UnityEvent();
        UnityEngine.Events.UnityEvent onCancel = new UnityEngine.Events.UnityEvent();
        // Confirming quits only in a built player; the cancel event has no listeners and just
        // dismisses the dialog.
        onConfirm.AddListener(() => {
            if (!Application.isEditor)
                System.Diagnostics.Process.GetCurrentProcess().Kill();
        });
        // Events and button labels are matched by index: confirm first, then cancel.
        UnityEngine.Events.UnityEvent[] events = { onConfirm, onCancel };
        string[] texts = { PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Confirm_Text"), PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Cancel_Text") };
        UIManager.Instance.ShowModalWindow(ModalWindow.Layout.Vertical, "", null, question, events, texts, true);
    }

    public void OnReturnToStart()
    {
        string question = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Main_Menu_Text");
        UnityEngine.Events.UnityEvent onConfirm = new UnityEngine.Events.UnityEvent();
        UnityEngine.Events.UnityEvent onCancel = new UnityEngine.Events.UnityEvent();
        onConfirm.AddListener(ReturnToStartMenu);
        UnityEngine.Events.UnityEvent[] events = { onConfirm, onCancel };
        string[] texts = { PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Confirm_Text"), PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Cancel_Text") };
        UIManager.Instance.ShowModalWindow(ModalWindow.Layout.Vertical, "", null, question, events, texts, true);
    }

    /// <summary>
    /// Runs on confirmation: closes the menu, clears map cache, saved game state, pinned recipes
    /// and active statuses, hides the on-screen UI, then loads the start menu.
    /// </summary>
    public void ReturnToStartMenu()
    {
        CloseUI();
        MapCacheManipulation.RestartCache();
        PixelCrushers.SaveSystem.ResetGameState();
        UIManager.Instance.ToggleOnScreenUI(false, false);
        RecipePinsManager.UnpinAllRecipes(false);
        PlayerStats.ActiveStatuses.Clear();
        SceneHandler.Load(SceneHandler.Scene.StartMenu.ToString());
    }
    #endregion
}
