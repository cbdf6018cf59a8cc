/*
 * Button-mash minigame: each player action tweens a strength bar up by a fixed bump, while Update
 * drains it every frame. Holding the bar at or above the confirmation threshold for the
 * confirmation delay sets a successful result and ends the game, and dipping below cancels the
 * pending confirmation. An optional animator is frozen at start and plays, with a looping sound,
 * only while the bar is high. On success, an optional sprite animation, an event and a sound fire.
 */
using DG.Tweening;
using Elendow.SpritedowAnimator;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public class StrengthMinigame : Minigame
{
    [Header("Strength Minigame")]
    [SerializeField] private Image strengthBar;                         /**< Strength bar fill */
    [SerializeField] private RectTransform buttonKey;                   /**< Visual representation button */

    [Space]
    [SerializeField] private Animator objectAnimator;                   /**< Option animator component to stop and play animation*/
    [SerializeField] private string animatorParameter;
    [SerializeField] private float animationSpeed;

    [Space]
    [SerializeField] private SpriteAnimator spriteAnimator;             /**< Option animator component to play animation when minigame ends */
    [SerializeField] private SpriteAnimation animationUponEndMinigame;

    [Space]
    [SerializeField] private float barDecreaseSpeed;
    [Space]
    [SerializeField] private float confirmationThreshold = 0.9f;        /**< What strength bar value to confirm when reaching top */
    [SerializeField] private float confirmationDelay = 2f;              /**< What time before to confirm once fill is high */
    [Space]
    [SerializeField] private float barIncreaseBump;                     /**< Amount filled on each tap */
    [SerializeField] private float bumpAnimationTime;                   /**< Amount of time for each tap fill animation*/

    [Space]
    [SerializeField] private EventReference OnSuccessSFX;
    [SerializeField] private UnityEngine.Events.UnityEvent onSuccess;   /**< Event for effect on minigame success */

    private Vector3 defaultButtonPos;                                   /**< Default position of buttonKey*/
    private Sequence strengthBump;                                      /**< Animation for strength bar bump */
    private Sequence buttonSmashAnimation;                              /**< Animation for button while minigame is in progress */
    private ButtonPrompt button;
    private Coroutine confirmationCoroutine;                            /**< Coroutine to confirm success*/

    protected override void OnEnable()
    {
        base.OnEnable();
        // Cached so that each PrepareForStart can snap the key back after the smash animation has
        // moved it.
        defaultButtonPos = buttonKey.localPosition;
    }

    public override void OnInteract()
    {
        base.OnInteract();
        PrepareForStart();
    }

    private void Update()
    {
        if (InProgress)
        {
            DecreaseBar();
            if (objectAnimator != null)
            {
                // The animator only runs while the bar is at or above the threshold.
                bool atOrAboveThreshold = strengthBar.fillAmount >= confirmationThreshold;
                objectAnimator.speed = atOrAboveThreshold ? animationSpeed : 0;
                if (atOrAboveThreshold)
                {
                    PlayLoopingSFX();
                }
                else if (strengthBar.fillAmount < confirmationThreshold / 2)
                {
                    StopLoopingSFX();
                }
            }
            // Only one confirmation timer runs at a time: it starts on reaching the threshold and
            // is discarded if the bar falls back before it fires.
            if (strengthBar.fillAmount >= confirmationThreshold && confirmationCoroutine == null)
            {
                confirmationCoroutine = StartCoroutine(EndMinigameAfterDelay());
            }
            else if (strengthBar.fillAmount < confirmationThreshold && confirmationCoroutine != null)
            {
                StopCoroutine(confirmationCoroutine);
                confirmationCoroutine = null;
            }
        }
    }

    public override void PrepareForStart()
    {
        base.PrepareForStart();
        buttonKey.localPosition = defaultButtonPos;
        // The prompt is looked up once from the minigame UI and then reused.
        if (button == null){ button = minigameUI.GetComponentInChildren<ButtonPrompt>(); }
        button.ButtonSmashAnimation(true);
        strengthBar.fillAmount = 0f;
        SetPlayerPosition(PlayerController.Instance.transform);
        StartMinigame();
    }

    public override void StartMinigame()
    {
        base.StartMinigame();

        if(objectAnimator != null && !string.IsNullOrEmpty(animatorParameter))
        {
            objectAnimator.SetTrigger(animatorParameter);
            // Advancing the animator one step lets the trigger take effect before speed 0 freezes
            // it on that state.
            objectAnimator.Update(Time.fixedDeltaTime);
            objectAnimator.speed = 0;
        }

        ButtonSmashAnimation(true);
    }

    private void ButtonSmashAnimation(bool start)
    {
        // Stopping kills with completion, which fires OnComplete and eases the key back to its
        // default position; starting just drops any old sequence.
        buttonSmashAnimation?.Kill(!start);
        if (!start) { return; }
        buttonSmashAnimation = DOTween.Sequence();
        buttonSmashAnimation
            .Append(buttonKey.DOLocalMoveY(buttonKey.localPosition.y - 2.5f, 0.125f))
            .Append(buttonKey.DOLocalMoveY(buttonKey.localPosition.y + 2.5f, 0.125f));
        // The loops end through ButtonSmashAnimation(false), which EndMinigame calls.
        buttonSmashAnimation.SetLoops(1000000, LoopType.Restart);
        buttonSmashAnimation.OnComplete(() =>
        {
            buttonKey.DOLocalMove(defaultButtonPos, 0.1f);
        });
    }

    public override void PlayerAction()
    {
        BumpStrengthBar();
    }

    private void BumpStrengthBar()
    {
        // Completing the previous bump first makes taps stack: with the fill at 0.5 tweening to
        // 0.7 and a bump of 0.2, a new tap jumps to 0.7 and targets 0.9.
        strengthBump?.Kill(true);
        strengthBump = DOTween.Sequence();
        float result = Mathf.Clamp(strengthBar.fillAmount + barIncreaseBump, 0f, 1f);
        strengthBump.Append(strengthBar.DOFillAmount(result, bumpAnimationTime));
    }

    private void DecreaseBar() //Decrease the value of the bar
    {
        // barDecreaseSpeed is fill per second, so at 0.5 and 60 fps each frame removes about
        // 0.0083.
        float result = Mathf.Clamp(strengthBar.fillAmount - barDecreaseSpeed * Time.deltaTime, 0f, 1f);
        strengthBar.fillAmount = result;
    }

    private System.Collections.IEnumerator EndMinigameAfterDelay()
    {
        yield return new WaitForSeconds(confirmationDelay);
        // The bar is re-checked after the wait because the drain may have lowered it; in this
        // class only this path sets result to 1.
        if (strengthBar.fillAmount >= confirmationThreshold)
        {
            result = 1;
            EndMinigame();
        }
    }

    public override void EndMinigame()
    {
        if (confirmationCoroutine != null)
            StopCoroutine(confirmationCoroutine);

        if (objectAnimator != null)
        {
            StopLoopingSFX();
            objectAnimator.speed = 1;
        }

        ButtonSmashAnimation(false);
        // Clearing inProgress stops Update from draining the bar or restarting confirmation.
        inProgress = false;
        minigameUI.SetActive(false);
        button.ButtonSmashAnimation(false);
        PlayerController.Instance.MinigameController.CurrentMinigame = null;
        // Control returns to the player: the character goes back to its normal state, input goes
        // to the "Player" action map, and the camera returns to the last one used when a minigame
        // camera is set.
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        GameManager.Instance.InputHandler.SwitchCurrentActionMap("Player");
        if (minigameCamera != null)
        {
            CameraManager.Instance.LookAtCamera(CameraManager.Instance.LastCameraUsed);
        }
        if(result > 0)
        {
            if (spriteAnimator != null && animationUponEndMinigame != null)
            {
                spriteAnimator.Play(animationUponEndMinigame);
            }
            onSuccess?.Invoke();
            if (!OnSuccessSFX.IsNull)
            {
                RuntimeManager.PlayOneShot(OnSuccessSFX);
            }
        }
        if (hudVisibility != HUDManager.Visibility.Visible) { UIManager.Instance.ToggleOnScreenUI(true); }
    }
}
