/*
 * Shows one tutorial window through static entry points. OpenTutorialWindow stores the chosen
 * tutorial in a static slot and opens the UIManager's TutorialUI, which reads that slot in OpenUI.
 * Tutorials already discovered skip the window: a coroutine on the GameManager waits 0.1 s, runs
 * the caller's action and closes silently. ResetTutorials must run first, since it loads
 * AllTutorials from Resources.
 */
using DG.Tweening;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TutorialManager : SimpleUIWindow
{
    public static Tutorial[] AllTutorials;
    static Tutorial toShow;
    public static bool ShowTutorial = true;

    [SerializeField] Transform content;
    [SerializeField] Button closeButton;
    [SerializeField] TextMeshProUGUI title, subtitle, text;
    [SerializeField] GameObject[] tutorialImages;

    static bool rapidClose;

    UnityEngine.Events.UnityEvent actionToRunOnClose;

    public override bool PerformSetupAfterAnimation() { return true; }

    public static void OpenTutorialWindow(string tutorialName, UnityEngine.Events.UnityEvent action)
    {
        // Matching uses Contains, so a name found inside several tutorial names picks whichever
        // loaded first. FirstOrDefault gives null when nothing matches.
        toShow = AllTutorials.FirstOrDefault(x => x.name.Contains(tutorialName));
        rapidClose = false;

        // With tutorials turned off, marking the tutorial discovered sends it through the
        // delayed-close path below.
        if (!ShowTutorial)
        {
            toShow.Discovered = true;
        }

        if (toShow.Discovered)
        {
            GameManager.Instance.StartCoroutine(CloseTutorialAfterDelay(action));
            return;
        }
        Lua.Run("BlockPlayerAfterConversation(true)");
        UIManager.Instance.TutorialUI.OpenUI();
        // The action runs in CloseUI. Clearing the close button's listeners first keeps repeated
        // openings from stacking close handlers.
        UIManager.Instance.TutorialUI.actionToRunOnClose = action;

        UIManager.Instance.TutorialUI.closeButton.onClick.RemoveAllListeners();
        UIManager.Instance.TutorialUI.closeButton.onClick.AddListener(() => UIManager.Instance.TutorialUI.CloseUI());
    }

    public static IEnumerator CloseTutorialAfterDelay(UnityEngine.Events.UnityEvent action)
    {
        yield return new WaitForSeconds(0.1f);
        rapidClose = true;
        action?.Invoke();
        UIManager.Instance.TutorialUI.CloseUI();
    }

    public static void ResetTutorials()
    {
        if (AllTutorials == null) { AllTutorials = Resources.LoadAll<Tutorial>("Tutorials"); }

        foreach (Tutorial element in AllTutorials)
        {
            element.Discovered = false;
        }
    }

    public static void SetTutorial(string tutorialName, bool value)
    {
        AllTutorials.FirstOrDefault(x => x.name.Contains(tutorialName)).Discovered = value;
    }

    public override void OpenUI()
    {
        base.OpenUI();

        // Opening marks the tutorial discovered, except tutorials whose name contains "Anvil",
        // which appear every time.
        if (!toShow.name.Contains("Anvil"))
        {
            toShow.Discovered = true;
        }

        // Each image object is active only if the tutorial name contains that object's name.
        foreach (GameObject imageObj in tutorialImages)
            imageObj.SetActive(toShow.name.Contains(imageObj.name));
        
        title.text = DialogueManager.GetLocalizedText("Tutorial_Title");
        subtitle.text = toShow.subtitle;
        text.text = toShow.tips;
    }

    public override void CloseUI()
    {
        // The action is cleared after running so a later close does not run it again.
        actionToRunOnClose?.Invoke();
        actionToRunOnClose = null;
        

        animationSequence?.Kill();
        EventSystem.current.SetSelectedGameObject(null);

        CloseAnimation();

        Closing = true;
        // rapidClose is set only by the delayed-close coroutine. Resetting it lets the next normal
        // close play its sound.
        if (!OnCloseSFX.IsNull && !rapidClose)
            RuntimeManager.PlayOneShot(OnCloseSFX);
        rapidClose = false;
    }

    protected override void OnDisable()
    {
        // Returns to the previous window only if it is still active; otherwise the UI state
        // becomes NONE.
        UIManager.Instance.CurrentWindow = previousActiveWindow != null && previousActiveWindow.GetGameObject().activeInHierarchy ? previousActiveWindow : null;
        UIManager.Instance.State = UIManager.Instance.CurrentWindow == null ? UIManager.UIState.NONE : previousUIState;
    }

    protected override void OpenAnimation()
    {
        ScaleFromCenter(content as RectTransform, true);
    }

    protected override void CloseAnimation()
    {
        ScaleFromCenter(content as RectTransform, false);
    }
    protected override void LateUpdate() { }

    public override void FirstFrameSetup()
    {
        base.FirstFrameSetup();
        EventSystem.current.SetSelectedGameObject(closeButton.gameObject);
    }
}
