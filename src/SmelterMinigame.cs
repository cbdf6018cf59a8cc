/*
 * Runs a pumping minigame for the smelter: a marker slides between two boundaries, and each press
 * checks whether it sits inside a randomly placed good zone or the smaller bullseye centred in it.
 * A hit smelts one item and queues a floating bonus icon marked x2 or +, and these icons play one
 * after another. Presses and marker movement pause until a short UI bounce finishes. Difficulty
 * sets zone size and slider speed. The run ends on cancel, or when a smelt starts and the
 * smelter's stack is empty. The smelter's animator controller is also swapped by scene and forge
 * level.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FMODUnity;
using FMOD.Studio;
using TMPro;
public class SmelterMinigame : Minigame
{
    #region Inspector Variables
    [SerializeField]
    private RectTransform goodZoneFill;
    [SerializeField]
    private RectTransform bullseyeFill;
    [SerializeField]
    private RectTransform rhythmicSlider;
    [SerializeField]
    private RectTransform leftBoundary;
    [SerializeField]
    private RectTransform rightBoundary;
    [SerializeField]
    private float[] zoneSizes;
    [SerializeField]
    private float[] meterSpeeds;

    [Space]
    [SerializeField]
    private Image feedbackImage;
    [SerializeField]
    private Color greenColor;
    [SerializeField]
    private Color redColor;
    private float timeForFlash = 0.1f;

    [Space]
    [SerializeField]
    private Vector3 minigameUIDownOffset;
    [SerializeField]
    private float timeToAnimateUI;

    [Space]
    [SerializeField]
    private CanvasGroup bonusEffect;
    [SerializeField]
    private Image bonusImage;
    [SerializeField]
    private TextMeshProUGUI bonusQuantity;
    [SerializeField]
    private float bonusSlideOffset;
    [SerializeField]
    private float timeToFadeIn;
    [SerializeField]
    private float timeToSlide;
    [SerializeField]
    private float timeToPause;
    [SerializeField]
    private float timeToFadeOut;

    [Header("Extra SFX")]
    [SerializeField]
    private EventReference onSuperSuccessInputSFX;

    [Header("Animator Settings")]
    [SerializeField]
    private Animator[] smelterParts;
    [Space]
    [SerializeField]
    private Animator smelterToUpdate;
    [SerializeField]
    private AnimatorOverrideController blueSmelter, miniSmelter;
    #endregion

    #region Class Variables
    /// <summary>
    /// Default until SetDifficulty overrides it; measured in anchored-position units per second,
    /// since it is multiplied by the fixed time step.
    /// </summary>
    private float currentSliderSpeed = 125f;
    private float successZoneSize;
    /// <summary>
    /// +1 moves right and -1 left; FixedUpdate flips it at either boundary.
    /// </summary>
    private float sliderDirection;

    private Sequence feedbackFlash, currentBonusAnimation, animateInput;
    /// <summary>
    /// Parallel queues: each hit enqueues one paused sequence, one sprite and one multiplier, and
    /// DequeueBonusEffect removes one of each, keeping them aligned.
    /// </summary>
    private Queue<DG.Tweening.Sequence> bonusSequences;
    private Queue<Sprite> bonusImages;
    private Queue<int> multiplicators;
    /// <summary>
    /// Captured on the first enable; a default (zero) value is treated as not yet captured.
    /// </summary>
    private Vector3 originalBonusEffectPos;

    /// <summary>
    /// Gates both marker movement and presses; cleared on each press and restored when the input
    /// bounce completes.
    /// </summary>
    private bool canPump;
    #endregion
    #region Inherited Functions
    public override void OnInteract()
    {
        ItemObject item = BlacksmithManager.ItemInSmelter;
        // Only starts when the smelter holds at least one item.
        if (item != null && item.stackQuantity > 0)
        {
            PrepareForStart();
        }
    }
    public override void OnCancel()
    {
        // Guards against a repeated cancel ending the minigame twice.
        if (cancelingMinigame) return;
        cancelingMinigame = true;
        EndMinigame();
    }
    public override bool IsInteractable()
    {
        ItemObject item = BlacksmithManager.ItemInSmelter;
        return item != null && item.stackQuantity > 0;
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        SetSmelterAnimator(ForgeLevel);
        if(originalBonusEffectPos == default)
            originalBonusEffectPos = bonusEffect.transform.localPosition;
    }
    #endregion
    #region Specific functions
    protected void FixedUpdate()
    {
        if (!inProgress) return;

        if(canPump)
        {
            // Moves by direction × speed × fixed step, e.g. speed 125 at a 0.02 s step gives 2.5
            // units per tick.
            float delta = rhythmicSlider.anchoredPosition.x + (sliderDirection * currentSliderSpeed * Time.fixedDeltaTime);
            rhythmicSlider.anchoredPosition = new Vector2(delta, rhythmicSlider.anchoredPosition.y);
            // The position is not clamped, so the marker can pass a boundary by up to one step
            // before turning.
            if (rhythmicSlider.anchoredPosition.x <= leftBoundary.anchoredPosition.x)
            {
                sliderDirection = 1f;
            }
            else if (rhythmicSlider.anchoredPosition.x >= rightBoundary.anchoredPosition.x)
            {
                sliderDirection = -1f;
            }
        }
        
    }
    private void SetSmelterAnimator(int forgeLevel)
    {
        // The scene check comes first: camp scenes always get the mini smelter, whatever the forge
        // level.
        if (SceneHandler.GetCurrentScene().name.Contains("Camp"))
        {
            smelterToUpdate.runtimeAnimatorController = miniSmelter;
            return;
        }
        // At level 1 or below, the controller currently assigned is kept.
        if (PlayerVillageManager.Village == null || forgeLevel <= 1)
            return;

        smelterToUpdate.runtimeAnimatorController = blueSmelter;
    }
    private void SetObjectsPumping(bool boolean)
    {
        playerAnimator.SetBool("IsPumping", boolean);
        foreach (var smelter in smelterParts)
        {
            smelter.SetBool("IsPumping", boolean);
        }
    }
    public override void SetDifficulty(int dIndex)
    {
        base.SetDifficulty(dIndex);
        // Clamping makes difficulties past the end of an array reuse its last entry, e.g. index 5
        // with 3 zone sizes uses index 2.
        int clampedIndexZS = Mathf.Clamp(dIndex, 0, zoneSizes.Length - 1);
        successZoneSize = zoneSizes[clampedIndexZS];
        int clampedIndexS = Mathf.Clamp(dIndex, 0, meterSpeeds.Length - 1);
        currentSliderSpeed = meterSpeeds[clampedIndexS];
    }
    public override void PrepareForStart()
    {
        SetPlayerPosition(PlayerController.Instance.transform);
        // ItemInSmelter must be non-null here, which OnInteract checks before calling.
        SetDifficulty(BlacksmithManager.CraftingDifficulty(BlacksmithManager.ItemInSmelter.itemSO));

        //Get the total accessible space based on the parent boundaries
        RectTransform parentRect = goodZoneFill.parent as RectTransform;
        float maxWidth = parentRect.sizeDelta.x;

        // Determine the dynamic size and current width of the success zone based on difficulty
        float targetWidth = Mathf.Clamp(successZoneSize, 25f, maxWidth) ;
        float halfS = targetWidth*0.5f;
        float bullseyeSize = Mathf.Clamp(successZoneSize * 0.25f, 6f, maxWidth) ;
           

        //Dynamic placement
        float zonePosition = Random.Range(halfS, maxWidth - halfS);

        if (GameManager.Instance.PlayerStats.AcquiredSkills.ContainsKey(PlayerStats.SkillType.SMELTER_BULLSEYE))
        {
            int skillLevel = GameManager.Instance.PlayerStats.AcquiredSkills[PlayerStats.SkillType.SMELTER_BULLSEYE];
            // Each skill level adds the same flat amount to both the zone and the bullseye.
            float skillIncrease = PlayerStats.SmelterBullseyeIncrease * skillLevel;
            targetWidth = Mathf.Clamp(targetWidth + skillIncrease, 0f, maxWidth);
            bullseyeSize = Mathf.Clamp(bullseyeSize + skillIncrease, 0f, maxWidth);
        }

        //Update the visuals without disturbing the anchors, we keep it in absolute from left
        goodZoneFill.sizeDelta = new Vector2(targetWidth, goodZoneFill.sizeDelta.y);
        bullseyeFill.sizeDelta = new Vector2(bullseyeSize, bullseyeFill.sizeDelta.y);

        // Both share one centre, so the bullseye sits in the middle of the good zone.
        goodZoneFill.anchoredPosition = bullseyeFill.anchoredPosition = new Vector2(zonePosition, 0);
        
        // The marker starts at the left, heading right.
        rhythmicSlider.anchoredPosition = new Vector2(0f, rhythmicSlider.anchoredPosition.y);
        sliderDirection = 1f;

        base.PrepareForStart();
        playerAnimator.SetTrigger("StartSmelter");
        // Presses are refused until StartMinigame enables pumping.
        canPump = false;

        foreach (var smelter in smelterParts)
        {
            smelter.SetTrigger("Start");
        }
    }
    public override void StartMinigame()
    {
        base.StartMinigame();

        canPump = true;
        // Snaps the marker onto the left boundary, overriding the reset made in PrepareForStart.
        rhythmicSlider.transform.localPosition = leftBoundary.transform.localPosition;

        minigameUI.SetActive(true);
        SetObjectsPumping(true);

        // Removed in EndMinigame; CheckEnd ends the run when a smelt starts with the stack empty.
        BlacksmithManager.OnStartedSmelter += CheckEnd;
    }

    private void CheckEnd()
    {
        ItemObject item = BlacksmithManager.ItemInSmelter;
        if(item == null || item.stackQuantity <= 0)
        {
            EndMinigame();
        }
    }
    public override void PlayerAction()
    {
        if (!canPump) return;

        // One press per bounce: canPump only returns when AnimateUIInput finishes, about
        // timeToAnimateUI plus 0.5 s later, and the marker is frozen meanwhile.
        canPump = false;
        AnimateUIInput();
        CheckSliderLocation();
    }
    private void CheckSliderLocation()
    {
        // Each range is centre ± half width, e.g. a 100-wide zone at 200 accepts marker x from 150
        // to 250 inclusive.
        float offset = goodZoneFill.sizeDelta.x * .5f, bullseyeSuccessOffset = bullseyeFill.sizeDelta.x * .5f;
        bool isGoodZone = rhythmicSlider.anchoredPosition.x >= goodZoneFill.anchoredPosition.x - offset
        && rhythmicSlider.anchoredPosition.x <= goodZoneFill.anchoredPosition.x + offset;

        bool isBullseyeZone = rhythmicSlider.anchoredPosition.x >= bullseyeFill.anchoredPosition.x - bullseyeSuccessOffset
            && rhythmicSlider.anchoredPosition.x <= bullseyeFill.anchoredPosition.x + bullseyeSuccessOffset;

        // A bullseye hit counts as a success even if it lies outside the good zone.
        FlashFeedback(isGoodZone || isBullseyeZone);
        PlayInputSFX(isGoodZone, isBullseyeZone);
        if ((isGoodZone || isBullseyeZone) && BlacksmithManager.ItemInSmelter != null)
        {
            // A bullseye shows x2 and a normal hit shows +. The running smelting sequence is
            // killed before one item is smelted directly.
            QueueBonusEffect(BlacksmithManager.ItemInSmelter.itemSO.meltResult.item.artwork, isBullseyeZone ? 2 : 1);
            BlacksmithManager.SmeltingSequence?.Kill();
            BlacksmithManager.SmeltOneItem(isBullseyeZone);
            DailyRecap.AddRecapEntry(RecapCategory.RecapType.Minigames, minigameArtwork, 1);
        }
    }
    private void AnimateUIInput()
    {
        animateInput?.Kill();
        animateInput = DOTween.Sequence();

        Vector3 originalPos = minigameUI.transform.localPosition, downPos = minigameUI.transform.localPosition - minigameUIDownOffset;
        // Down and back each take half of timeToAnimateUI, followed by a 0.5 s pause before
        // presses reopen.
        float animeTime = timeToAnimateUI / 2;
        animateInput.Append(minigameUI.transform.DOLocalMove(downPos, animeTime)).Append(minigameUI.transform.DOLocalMove(originalPos,animeTime)).AppendInterval(0.5f)
        .OnComplete(() =>
        {
            canPump = true;
        });
    }
    private void FlashFeedback(bool success)
    {
        // Kill(true) finishes the previous flash, so its OnComplete resets the colour before the
        // new one is set.
        feedbackFlash?.Kill(true);

        feedbackImage.color = success? greenColor : redColor;
        feedbackFlash = DOTween.Sequence();
        // Fades in and then out, 0.1 s each, ending fully transparent.
        feedbackFlash.Append(feedbackImage.DOFade(1, timeForFlash)).Append(feedbackImage.DOFade(0, timeForFlash))
            .OnComplete(() => feedbackImage.color = new Color(0,0,0,0));
    }

    private void PlayInputSFX(bool inZone, bool bullseye)
    {
        if(bullseye)
            RuntimeManager.PlayOneShot(onSuperSuccessInputSFX);
        else if (inZone)
            RuntimeManager.PlayOneShot(onCorrectInputSFX);
        else
            RuntimeManager.PlayOneShot(onWrongInputSFX);
    }
    public override void EndMinigame()
    {
        // Unsubscribing first stops a later smelt event from calling EndMinigame again.
        BlacksmithManager.OnStartedSmelter -= CheckEnd;

        canPump = false;
        SetObjectsPumping(false);
        foreach (var smelter in smelterParts)
        {
            smelter.SetTrigger("End");
        }
        playerAnimator.SetTrigger("EndMinigame");

        // Teardown is done here directly instead of through base.EndMinigame: input, UI, the
        // interactable, the controller's current minigame and the action map are all restored.
        inProgress = false;
        minigameUI.SetActive(false);

        if (MinigameInteractable != null)
            MinigameInteractable.gameObject.SetActive(true);
        interactableButton.SetActive(previousInteractableStatus);

        PlayerController.Instance.MinigameController.CurrentMinigame = null;
        GameManager.Instance.InputHandler.SwitchCurrentActionMap("Player");

        // Pending effects are dropped. The one playing is completed below, so its OnComplete
        // resets the bonus graphic and finds the queue empty.
        if (bonusSequences != null && bonusSequences.Count > 0)
        {
            bonusSequences.Clear();
            bonusImages?.Clear();
            multiplicators?.Clear();
        }
            
        currentBonusAnimation?.Kill(true);

        if (minigameCamera != null)
            CameraManager.Instance.LookAtCamera(CameraManager.Instance.LastCameraUsed);
    }
    //This function is called from an animation event
    private void StartSmelterSound()
    {
        RuntimeManager.PlayOneShotAttached("event:/Actions/Minigame/Smelter Start", gameObject);

    }
    private void EndSmelterSound()
    {
        RuntimeManager.PlayOneShotAttached("event:/Actions/Minigame/Smelter End", gameObject);
    }
    /// <summary>
    /// Ignores the success flag and always plays the loop event.
    /// </summary>
    protected override void PlayOneShotSFX(int isSuccess = 1)
    {
        RuntimeManager.PlayOneShotAttached("event:/Actions/Minigame/Smelter Loop", gameObject);
    }
    #region Animations
    private void QueueBonusEffect(Sprite itemImage, int multiplicator)
    {
        var sequenceEffect = DOTween.Sequence();
        // Slides up while fading in (Insert at 0), holds, fades out, then resets position and
        // alpha and chains to the next queued effect.
        sequenceEffect.Append(bonusEffect.transform.DOLocalMoveY(originalBonusEffectPos.y + bonusSlideOffset, timeToSlide))
            .Insert(0, bonusEffect.DOFade(1f, timeToFadeIn)).AppendInterval(timeToPause).Append(bonusEffect.DOFade(0f, timeToFadeOut))
            .OnComplete(() =>
            {
                bonusEffect.transform.localPosition = originalBonusEffectPos;
                bonusEffect.alpha = 0;
                DequeueBonusEffect();
            });
        // Paused so it plays only when DequeueBonusEffect reaches it.
        sequenceEffect.Pause();
        bonusSequences ??= new Queue<DG.Tweening.Sequence>();
        bonusSequences.Enqueue(sequenceEffect);
        bonusImages ??= new Queue<Sprite>();
        bonusImages.Enqueue(itemImage);
        multiplicators ??= new Queue<int>();
        multiplicators.Enqueue(multiplicator);

        DequeueBonusEffect();
    }
    private void DequeueBonusEffect()
    {
        // Returns while an effect is playing; that effect's OnComplete calls back here, so effects
        // play strictly in order.
        if (bonusSequences.Count <= 0 || (currentBonusAnimation != null && currentBonusAnimation.IsPlaying()))
            return;

        bonusImage.sprite = bonusImages.Dequeue();
        int mult = multiplicators.Dequeue();
        bonusQuantity.text = mult > 1 ? $"x{mult}" : $"+";
        currentBonusAnimation = bonusSequences.Dequeue();
        currentBonusAnimation.Play();
    }
    #endregion
    #endregion

}
