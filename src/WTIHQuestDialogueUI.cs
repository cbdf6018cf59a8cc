/*
 * Quest dialogue window hooked into UIManager. OpenUI registers it as the current window and
 * switches UIManager to the UI state. CloseUI hides it and resets both. Each plays its FMOD sound
 * when one is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using PixelCrushers.QuestMachine;
using UnityEngine.UI;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using FMODUnity;
using DG.Tweening;


public class WTIHQuestDialogueUI : UnityUIQuestDialogueUI, IUIWindow
{
    [Header("SFX")]
    [SerializeField] private EventReference OnOpenSFX;
    [SerializeField] private EventReference OnCloseSFX;

    protected Sequence animationSequence;

    public bool InAnimation()
    {
        // Counts as animating only while a DOTween sequence exists and is playing.
        return animationSequence != null && animationSequence.IsPlaying();
    }

    public virtual bool CanBeCanceled()
    {
        return true;
    }

    public virtual void OpenUI()
    {
        UIManager.Instance.CurrentWindow = this;
        UIManager.Instance.State = UIManager.UIState.UI;


        if (!OnOpenSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(OnOpenSFX);
        }
    }
    public void CloseUI()
    {
        this.Hide();
        UIManager.Instance.CurrentWindow = null;
        UIManager.Instance.State = UIManager.UIState.NONE;

        if (!OnCloseSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(OnCloseSFX);
        }
    }

    /// <summary>
    /// The three interaction inputs are accepted and ignored by this window.
    /// </summary>
    public void MainInteraction(bool start) { }
    public void SecondInteraction(bool start) { }
    public void ThirdInteraction(bool start) { }

    public bool PerformedSetup()
    {
        return true;
    }

    /// <summary>
    /// Setup is reported as done, and none is requested after the opening animation.
    /// </summary>
    public bool PerformSetupAfterAnimation()
    {
        return false;
    }

    public void FirstFrameSetup()
    {

    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
