/*
 * Runs the settings window on top of SimpleUIWindow. It slides down to open and up to close, keeps
 * a tab selected, and takes back the UI manager's current window once its animation stops. On
 * set-up it selects the starting tab, fits scroll-to-selection helpers on the open tab and focuses
 * the general tab's first control. It holds the general, audio and rebinding sections, applies
 * their saved data through SetInitialSettings and saves the bindings when disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FMODUnity;
using UnityEngine.EventSystems;

public class SettingsWindowManager : SimpleUIWindow
{
    [SerializeField]
    private EventReference OnBackSFX;

    [Header("Settings")]
    public UITabGroup TabGroup;

    [SerializeField] private UITabButton startingTab;

    [Space]
    public GeneralSettingsManager generalSettings;
    public AudioManager audioSettings;
    public RebindingUI rebindingUI;

    private GameObject lastSelectedButton;

    /// <summary>
    /// Set-up is triggered by the slide-down completion, which calls FirstFrameSetup.
    /// </summary>
    public override bool PerformSetupAfterAnimation() => false;

    public void SetInitialSettings()
    {
        generalSettings.ApplyData();
        audioSettings.ApplyData();
        rebindingUI.ApplySavedBindings();
    }

    protected override void OnDisable()
    {
        rebindingUI.SaveOverridenBindings();

        foreach (var item in TabGroup.tabButtons)
        {
            item.Deselect();
        }
    }

    /// <summary>
    /// Unlike the base, this closes even while firstFrame is set. Outside the StartMenu scene it
    /// reopens the pause menu and plays the back sound instead of the close sound.
    /// </summary>
    public override void CloseUI()
    {
        animationSequence?.Kill();
        EventSystem.current.SetSelectedGameObject(null);

        CloseAnimation();

        Closing = true;
        firstFrame = true;


        // If its not the title screen of the game
        if (SceneHandler.GetCurrentScene().name != "StartMenu")
        {
            UIManager.Instance.PauseMenu.OpenUI();

            if (!OnBackSFX.IsNull)
            {
                RuntimeManager.PlayOneShot(OnBackSFX);
            }

            return;
        }

        if (!OnCloseSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(OnCloseSFX);
        }
    }

    protected override void OpenAnimation()
    {
        VerticalSlideDown(transform as RectTransform, true);
    }

    protected override void CloseAnimation()
    {
        VerticalSlideUp(transform as RectTransform, false);
    }

    /// <summary>
    /// Gives each selectable under the content a WTIHScroll, adding one when it is missing,
    /// configured with the enclosing ScrollRect and the positions of that ScrollRect parent's
    /// second and third children. It then moves the content back to its origin.
    /// </summary>
    public static void SetScroll(Transform contentWindow)
    {
        Selectable[] allSelectables = contentWindow.GetComponentsInChildren<Selectable>();

        foreach (var item in allSelectables)
        {
            WTIHScroll scrollObject = item.GetComponent<WTIHScroll>();

            if (scrollObject == null)
            {
                scrollObject = item.gameObject.AddComponent<WTIHScroll>();
            }

            ScrollRect scrollRect = contentWindow.GetComponentInParent<ScrollRect>(true);

            var pos = new Vector3[] { scrollRect.transform.parent.GetChild(1).position,
                                            scrollRect.transform.parent.GetChild(2).position};
            scrollObject.SetScrollToMe(1f, scrollRect, pos);
        }

        contentWindow.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Does not run the base frame check. It reselects the starting tab whenever none is selected,
    /// even while inactive, and claims the current window only after the animation stops.
    /// </summary>
    protected override void LateUpdate()
    {
        if (TabGroup.SelectedTab == null)
        {
            startingTab.Select();
        }

        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (animationSequence != null && animationSequence.IsPlaying())
        {
            return;
        }

        if (UIManager.Instance.CurrentWindow != this)
        {
            UIManager.Instance.CurrentWindow = this;
        }
    }

    public override void FirstFrameSetup()
    {
        startingTab.Select();

        SettingsWindowManager.SetScroll(TabGroup.OpenWindow.GetComponentInChildren<ScrollRect>().content);

        firstFrame = true;

        generalSettings.ContentWindow.GetComponentInChildren<Selectable>().Select();

        Debug.Log("after select " + UIManager.Instance.CurrentWindow.PerformedSetup().ToString());
        base.FirstFrameSetup();
    }

    /// <summary>
    /// Inverted because firstFrame means not yet set up. GeneralSettingsManager clears it while
    /// rebuilding its tab.
    /// </summary>
    public void SettingsIsSetup(bool value)
    {
        firstFrame = !value;
    }
}
