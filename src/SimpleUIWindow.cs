/*
 * Base behaviour for UI windows. Enabling a window records the UI manager's state and current
 * window and takes them over, and disabling it hands them back. OpenUI saves the anchored position
 * once, starts the open animation and activates the object; CloseUI starts the close animation,
 * which deactivates the object at once or when its tween ends. The firstFrame flag stays set from
 * enable until FirstFrameSetup runs, either from LateUpdate or from an opening tween's completion,
 * and CloseUI is ignored while it is set. The slide and scale templates build DOTween sequences
 * that ignore the time scale.
 */
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;

public class SimpleUIWindow : MonoBehaviour, IUIWindow
{
    [SerializeField]
    protected EventReference OnOpenSFX;

    [SerializeField]
    protected EventReference OnCloseSFX;

    /// <summary>
    /// Set by CloseUI and cleared on the next enable.
    /// </summary>
    public bool Closing { get; protected set; }

    protected UIManager.UIState previousUIState;
    protected IUIWindow previousActiveWindow;

    /// <summary>
    /// True from enable until FirstFrameSetup runs. PerformedSetup reports its inverse.
    /// </summary>
    protected bool firstFrame;

    protected Sequence animationSequence;

    /// <summary>
    /// The layout position captured on the first OpenUI. The slide animations open to it and reset
    /// to it after closing.
    /// </summary>
    protected bool hasSavedPos = false;
    protected Vector2 defaultAnchoredPos;

    #region Main UI functions

    public virtual bool CanBeCanceled() => true;

    protected virtual void OnEnable()
    {
        Closing = false;
        firstFrame = true;

        if (UIManager.Instance != null)
        {
            previousUIState = UIManager.Instance.State;
            previousActiveWindow = UIManager.Instance.CurrentWindow;

            UIManager.Instance.CurrentWindow = this;
            UIManager.Instance.State = UIManager.UIState.UI;
        }
    }

    /// <summary>
    /// Windows that return true from PerformSetupAfterAnimation skip this and rely on their tween's
    /// completion instead.
    /// </summary>
    protected virtual void LateUpdate()
    {
        if (firstFrame && !PerformSetupAfterAnimation())
        {
            FirstFrameSetup();
        }
    }

    /// <summary>
    /// Kill(true) completes the sequence first, so its completion callback runs before the sequence
    /// is discarded.
    /// </summary>
    void OnDestroy()
    {
        animationSequence?.Kill(true);
    }

    protected virtual void OnDisable()
    {
        if (UIManager.Instance)
        {
            // The previous window is restored only if it is still active; otherwise the UI returns
            // to NONE with no current window.
            bool previousUIActive = previousActiveWindow != null && previousActiveWindow.GetGameObject().activeInHierarchy;
            UIManager.Instance.State = previousUIActive ? previousUIState : UIManager.UIState.NONE;
            UIManager.Instance.CurrentWindow = previousUIActive ? previousActiveWindow : null;
        }
    }

    #endregion

    #region Window Manager

    /// <summary>
    /// The animation starts before activation, and activation runs OnEnable, which sets firstFrame
    /// again.
    /// </summary>
    public virtual void OpenUI()
    {
        if (!hasSavedPos)
        {
            hasSavedPos = true;
            defaultAnchoredPos = (transform as RectTransform).anchoredPosition;
        }

        animationSequence?.Kill();

        OpenAnimation();
        gameObject.SetActive(true);

        if (GameManager.Instance.DebugMode)
        {
            Debug.Log("opening " + gameObject.name + " and firstFrame is: " + firstFrame.ToString());
        }

        if (!OnOpenSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(OnOpenSFX);
        }
    }

    /// <summary>
    /// Ignored until first-frame set-up has finished, so a close cannot cut into an opening window.
    /// </summary>
    public virtual void CloseUI()
    {
        if (firstFrame)
        {
            return;
        }

        if (GameManager.Instance.DebugMode)
        {
            Debug.Log("closing " + gameObject.name + " and firstFrame is: " + firstFrame.ToString());
        }

        animationSequence?.Kill();

        EventSystem.current.SetSelectedGameObject(null);

        CloseAnimation();
        Closing = true;

        if (!OnCloseSFX.IsNull)
        {
            RuntimeManager.PlayOneShot(OnCloseSFX);
        }
    }

    public virtual void MainInteraction(bool start) { }

    public virtual void SecondInteraction(bool start) { }

    public virtual void ThirdInteraction(bool start) { }

    #endregion

    #region Animations

    /// <summary>
    /// The default false lets LateUpdate run set-up on the first frame.
    /// </summary>
    public virtual bool PerformSetupAfterAnimation() => false;

    public virtual void FirstFrameSetup()
    {
        firstFrame = false;
    }

    public bool PerformedSetup() => !firstFrame;

    protected virtual void OpenAnimation()
    {
    }

    /// <summary>
    /// Without an override, closing hides the window at once.
    /// </summary>
    protected virtual void CloseAnimation()
    {
        gameObject.SetActive(false);
    }

    #endregion

    #region Other helper methods

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public bool InAnimation()
    {
        return animationSequence != null && animationSequence.IsActive() && animationSequence.IsPlaying();
    }

    #endregion

    #region Simple Animation templates

    /// <summary>
    /// Opening places the panel at a y equal to its height and slides it to the saved default in
    /// 0.25 s, then calls FirstFrameSetup. Closing slides it to minus its height, deactivates it
    /// and restores the default position. With a height of 400 and a default y of 0, opening runs
    /// from 400 to 0 and closing from 0 to -400.
    /// </summary>
    protected void VerticalSlideDown(RectTransform panel, bool openingAnimation)
    {
        animationSequence?.Kill();
        animationSequence = DOTween.Sequence();

        float finalY = openingAnimation ? defaultAnchoredPos.y : -panel.sizeDelta.y;

        if (openingAnimation)
        {
            panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, panel.sizeDelta.y);
        }

        animationSequence.Append(panel.DOAnchorPosY(finalY, 0.25f, false));
        animationSequence.OnComplete(() =>
        {
            if (openingAnimation)
            {
                FirstFrameSetup();
                return;
            }

            gameObject.SetActive(false);
            panel.anchoredPosition = defaultAnchoredPos;
        });
        animationSequence.SetUpdate(true);
    }

    /// <summary>
    /// Mirrors VerticalSlideDown: opening starts at minus the panel height, and closing ends at
    /// plus it.
    /// </summary>
    protected void VerticalSlideUp(RectTransform panel, bool openingAnimation)
    {
        animationSequence?.Kill();
        animationSequence = DOTween.Sequence();

        float finalY = openingAnimation ? defaultAnchoredPos.y : panel.sizeDelta.y;

        if (openingAnimation)
        {
            panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, -panel.sizeDelta.y);
        }

        animationSequence.Append(panel.DOAnchorPosY(finalY, 0.25f, false));
        animationSequence.OnComplete(() =>
        {
            if (openingAnimation)
            {
                FirstFrameSetup();
                return;
            }

            gameObject.SetActive(false);
            panel.anchoredPosition = defaultAnchoredPos;
        });
        animationSequence.SetUpdate(true);
    }

    /// <summary>
    /// Overshoots to 1.2 before settling. Opening takes 0.2 s up to 1.2 and then 0.05 s to 1, while
    /// closing takes 0.05 s up to 1.2 and then 0.2 s to 0. Completion snaps the scale to the final
    /// value.
    /// </summary>
    protected void ScaleFromCenter(RectTransform panel, bool openingAnimation)
    {
        animationSequence?.Kill();
        animationSequence = DOTween.Sequence();

        float finalScale = openingAnimation ? 1 : 0;
        float intermediateScale = 1.2f;

        float intermediateTime = openingAnimation ? 0.2f : 0.05f;

        animationSequence
        .Append(panel.DOScale(intermediateScale, intermediateTime))
        .Append(panel.DOScale(finalScale, openingAnimation ? .05f : 0.2f));

        animationSequence.OnComplete(() =>
        {
            panel.localScale = new Vector3(finalScale, finalScale, finalScale);

            if (openingAnimation)
            {
                FirstFrameSetup();
                return;
            }

            gameObject.SetActive(false);
        });
        animationSequence.SetUpdate(true);
    }
    #endregion
}
