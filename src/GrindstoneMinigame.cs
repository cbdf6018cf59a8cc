/*
 * Runs a timed directional quick-time game on a grindstone and reports whether the crafted item
 * succeeded. SetDifficulty derives lives, event count and per-event time from the difficulty
 * arrays, the forge level and the player's skills. PrepareForStart resets counters and hides the
 * arrows, and StartMinigame begins a chain of events. Each event shows one arrow through a DOTween
 * sequence. A correct input, a wrong input or a timeout then changes lives and counters and plays
 * feedback whose completion calls StartNextEvent again. The chain stops in EndMinigame once all
 * events are played or lives reach zero, and the outcome goes to the CraftingStationUI that shares
 * this GameObject's name.
 */
using FMODUnity;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class to manage the crafting via minigames of Whetstones.
/// </summary>
public class GrindstoneMinigame : Minigame
{
    [Header("Grindstone Visuals")]
    [SerializeField] private RectTransform grindstone;
    [SerializeField] private Image item;
    [SerializeField] private Image itemFeedback;
    [SerializeField] private Color greenColor;
    [SerializeField] private Color redColor;
    /// <summary>
    /// Each child is one life icon; the child count is also the upper bound for availableLives.
    /// </summary>
    [SerializeField] private Transform livesParent;

    [Space]
    [SerializeField] private GameObject explosionPrefab;
    [SerializeField] private Transform explosionParentDump;

    [Space]
    [SerializeField] private Image[] arrows;

    [Header("Animation Settings")]
    [SerializeField] private float timeToFadeQTE;

    [Space]
    [SerializeField] private float shakeDuration;
    [SerializeField] private float shakeStrength;
    [SerializeField] private float feedbackFlashDuration;

    [Space]
    [SerializeField] private float timeToMoveToArrow;
    [SerializeField] private float timeToPauseAtArrow;
    [SerializeField] private float stretchValue;
    [SerializeField] private float timeToStretch;
    [SerializeField] private float timeToFlashArrow;


    [Header("Difficulty Settings")]
    [SerializeField] private int[] lifeAvailable;
    [SerializeField] private int[] eventsToPlay;
    [SerializeField] private float[] secondsPerEvents;


    private int availableLives;

    private int currentEvent;
    private int successfulEvents;
    private int totalEvents;

    private float timeForOneEvent;

    private Animator grindstoneAnimator;

    #region Setup

    public override void Awake()
    {
        base.Awake();

        grindstoneAnimator = GetComponent<Animator>();
    }

    public override void OnInteract()
    {
        base.OnInteract();

        // The station UI is found by this GameObject's name under the crafting UI, so both objects
        // must keep matching names; EndMinigame depends on the same lookup.
        UIManager.Instance.CraftingUI.transform.Find(this.gameObject.name).GetComponent<CraftingStationUI>().OpenUI(ForgeLevel, this);
    }

    public override void SetDifficulty(int d)
    {
        base.SetDifficulty(d);

        int forgeLevelBonus = Mathf.Clamp(ForgeLevel - 1, 0, 3); //forge level 3's bonus is at 2, Max forge level possible is 4 => bonus 3
        // Example: with difficulty 1, lifeAvailable[1] = 2 and ForgeLevel 3, the bonus is 2,
        // giving 4 lives, then capped by the number of life icons.
        availableLives = Mathf.Clamp(lifeAvailable[Mathf.Clamp(d, 0, lifeAvailable.Length-1)] + forgeLevelBonus, 0, livesParent.childCount);

        if (GameManager.Instance.PlayerStats.AcquiredSkills.ContainsKey(PlayerStats.SkillType.GRINDSTONE_LIFE))
        {
            int lifeBonusLevel = GameManager.Instance.PlayerStats.AcquiredSkills[PlayerStats.SkillType.GRINDSTONE_LIFE];
            // Each GRINDSTONE_LIFE skill level adds one life, again capped by the icon count.
            availableLives = Mathf.Clamp(availableLives + lifeBonusLevel, 0, livesParent.childCount);
        }

        totalEvents = eventsToPlay[Mathf.Clamp(d, 0, eventsToPlay.Length - 1)];
        
        timeForOneEvent = secondsPerEvents[Mathf.Clamp(d, 0, secondsPerEvents.Length - 1)];
        if (GameManager.Instance.PlayerStats.AcquiredSkills.ContainsKey(PlayerStats.SkillType.GRINDSTONE_TIME))
        {
            // A level-2 skill adds twice PlayerStats.GrindstoneTimeIncrease seconds to the hold
            // time of every arrow.
            int timeBonusLevel = GameManager.Instance.PlayerStats.AcquiredSkills[PlayerStats.SkillType.GRINDSTONE_TIME];
            float timeBonus = PlayerStats.GrindstoneTimeIncrease * timeBonusLevel;
            timeForOneEvent = Mathf.Clamp(timeForOneEvent + timeBonus, 0.0f, 15.0f); // Max time one event can last is 15
        }

        SetLivesVisual();
    }

    private void SetLivesVisual()
    {
        for (int i = 0; i < livesParent.childCount; i++)
        {
            // The first availableLives icons stay on and the rest turn off; for example, 3 lives
            // with 5 icons shows children 0 to 2.
            livesParent.GetChild(i).gameObject.SetActive(i < availableLives);
        }
    }

    public void SetItemImage(Item itemSO)
    {
        item.sprite = itemSO.artwork;
    }
    #endregion

    public override void PrepareForStart()
    {
        base.PrepareForStart();

        playerAnimator.SetTrigger("StartGrindstone");
        grindstoneAnimator.SetTrigger("Start");
        currentEvent = successfulEvents = 0;

        // Because lastInput starts at 0, the repeat rule in StartNextEvent never lets the first
        // event ask for index 0 (up).
        lastInput = 0;
        // Input stays blocked until StartNextEvent opens the first window.
        canPressQTE = false;
        foreach (var image in arrows)
        {
            // All arrows start fully transparent, so each event fades in only its own arrow.
            image.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        }
    }

    public override void StartMinigame()
    {
        base.StartMinigame();

        Rumbler.StartRumble(1.0f, 2.0f);

        StartNextEvent();
    }

    #region Grindstone Logic

    /// <summary>
    /// Index i here pairs with arrows[i] and is the target compared against the snapped stick
    /// direction.
    /// </summary>
    private readonly Vector2Int[] possibleInputs = { new Vector2Int(0, 1), new Vector2Int(-1, 0), new Vector2Int(1, 0), new Vector2Int(0, -1) }; // Order must match setup array

    /// <summary>
    /// True only while an arrow window is open, so a second press or a press after the timeout is
    /// ignored.
    /// </summary>
    private bool canPressQTE;
    private int lastInput;
    private int targetInput;

    private Sequence qteInputSequence;

    private void StartNextEvent()
    {
        // Killing the old window stops its sequence; its OnComplete does not run, so a stale
        // timeout cannot cost a life.
        qteInputSequence?.Kill();

        // Checked before every event, so the game ends as soon as all events are spent or the last
        // life is gone.
        if (currentEvent >= totalEvents || availableLives <= 0)
        {
            EndMinigame();
            return;
        }

        canPressQTE = true;

        targetInput = Random.Range(0, possibleInputs.Length);
        
        // This avoids the player getting the player to press the same input on two events with just one blink
        if (targetInput == lastInput)
        {
            // Example: after lastInput 2, a roll of 2 becomes 3; after lastInput 3, a roll of 3
            // wraps to 0.
            targetInput = (targetInput + 1) % possibleInputs.Length;
        }
        lastInput = targetInput;

        qteInputSequence = DOTween.Sequence();
        // Window timeline: fade in over timeToFadeQTE, hold for timeForOneEvent, then fade out
        // over timeToFadeQTE. Input is accepted during all three stages, and reaching the end with
        // no input counts as a miss.
        qteInputSequence.Append(arrows[targetInput].DOFade(1.0f, timeToFadeQTE))
            .AppendInterval(timeForOneEvent)
            .Append(arrows[targetInput].DOFade(0.0f, timeToFadeQTE))
            .OnComplete(() =>
            {
                canPressQTE = false;
                availableLives -= 1;
                currentEvent += 1;

                // The failure shake's OnComplete calls StartNextEvent, which keeps the chain going
                // after a timeout.
                UIHitAnimation(false);
                PlayErrorFeedback();
            }
        );
    }

    public override void DirectionalInput(Vector2 direction)
    {
        if (!canPressQTE)
        {
            return;
        }

        // Closing the window and killing the sequence before scoring stops the timeout callback
        // from also charging this event.
        canPressQTE = false;
        qteInputSequence?.Kill();

        arrows[targetInput].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

        // Each axis snaps to -1, 0 or 1 with a 0.15 dead zone. For example, (0.1, -0.9) becomes
        // (0, -1) and matches down, while (0.7, 0.7) becomes (1, 1), matches no arrow and counts
        // as wrong.
        int x = Mathf.Abs(direction.x) < 0.15f ? 0 : (int)Mathf.Sign(direction.x);
        int y = Mathf.Abs(direction.y) < 0.15f ? 0 : (int)Mathf.Sign(direction.y);
        bool success = x == possibleInputs[targetInput].x && y == possibleInputs[targetInput].y;

        playerAnimator.SetInteger("LeanInLevel", success ? 1 : 2); //0 = default, 1 = mini_rot, 2 = big_rot
        PlayOneShotSFX(success ? 1 : 0);
        UIHitAnimation(success);

        // The next event starts from a different sequence on each branch: after a miss, from the
        // shake's OnComplete set in UIHitAnimation; after a hit, from the end of
        // PlaySuccessAnimation.
        if (!success)
        {
            availableLives -= 1;
            PlayErrorFeedback();
        }
        else
        {
            successfulEvents += 1;
            PlaySuccessAnimation(x, y);
        }

        // Counted on both branches, so hits plus misses plus timeouts equal currentEvent.
        currentEvent += 1;
    }
    #endregion

    #region Animations
    /// <summary>
    /// The success motion and the error flash share inputFeedbackSequence, so each kills whatever
    /// the other left running.
    /// </summary>
    private Sequence inputFeedbackSequence;
    private Sequence uiFeedbackSequence;

    private void PlaySuccessAnimation(int xDir, int yDir)
    {
        inputFeedbackSequence?.Kill();
        inputFeedbackSequence = DOTween.Sequence();

        // Border and item feedback start green at alpha 0 so the fades below only change opacity.
        Image arrowBorder = arrows[targetInput].transform.GetChild(0).GetComponent<Image>();
        arrowBorder.color = new Color(greenColor.r, greenColor.g, greenColor.b, 0.0f);
        itemFeedback.color = new Color(greenColor.r, greenColor.g, greenColor.b, 0.0f);

        // Flash arrow
        inputFeedbackSequence.Insert(0.0f, arrowBorder.DOFade(1.0f, timeToFlashArrow))
            .Insert(timeToFlashArrow, arrowBorder.DOFade(0.0f, timeToFlashArrow));

        // Move item and spawn particle effect at arrow with offset
        inputFeedbackSequence.Insert(0.0f, item.transform.DOLocalMove(arrows[targetInput].transform.localPosition, timeToMoveToArrow)
            .OnComplete(SpawnExplosionVFX)
            )
            .Insert(timeToMoveToArrow + timeToPauseAtArrow, item.transform.DOLocalMove(Vector3.zero, timeToMoveToArrow));

        // Stretch item
        if (xDir != 0)
        {
            // A horizontal hit stretches along X and a vertical one along Y. Each stretch is timed
            // to return to scale 1 by the end of its leg, once on the way out and once on the way
            // back.
            inputFeedbackSequence.Insert(0.0f, item.transform.DOScaleX(stretchValue, timeToStretch))
                .Insert(timeToMoveToArrow - timeToStretch, item.transform.DOScaleX(1.0f, timeToStretch));
            inputFeedbackSequence.Insert(timeToMoveToArrow + timeToPauseAtArrow, item.transform.DOScaleX(stretchValue, timeToStretch))
                .Insert(timeToMoveToArrow + timeToPauseAtArrow + timeToMoveToArrow - timeToStretch, item.transform.DOScaleX(1.0f, timeToStretch));
        }
        else if (yDir != 0)
        {
            inputFeedbackSequence.Insert(timeToStretch, item.transform.DOScaleY(stretchValue, timeToStretch))
                .Insert(timeToMoveToArrow - timeToStretch, item.transform.DOScaleY(1.0f, timeToStretch));
            inputFeedbackSequence.Insert(timeToMoveToArrow + timeToPauseAtArrow, item.transform.DOScaleY(stretchValue, timeToStretch))
                .Insert(2 * timeToMoveToArrow + timeToPauseAtArrow - timeToStretch, item.transform.DOScaleY(1.0f, timeToStretch));
        }

        // The sequence ends with its latest tween, so the next event waits for the whole success
        // animation.
        inputFeedbackSequence.OnComplete(StartNextEvent);
    }

    private void SpawnExplosionVFX()
    {
        // The green item flash lasts 0.05 s. The explosion spawns at the arrow's world position
        // under explosionParentDump, where EndMinigame clears it.
        itemFeedback.DOFade(1.0f, 0.05f).OnComplete(() =>
            {
                GameObject explosionFX = Instantiate(explosionPrefab, arrows[targetInput].transform.position, Quaternion.identity, explosionParentDump);
                itemFeedback.DOFade(0.0f, 0.05f);
            }
        );
    }

    private void UIHitAnimation(bool success)
    {
        uiFeedbackSequence?.Kill();
        uiFeedbackSequence = DOTween.Sequence();

        if (success)
        {
            float diff = 14;
            // Both target positions are computed when the tweens are built, so the stone drops 14
            // units and returns to where it was at call time, taking 0.16 s in total.
            uiFeedbackSequence.Append(grindstone.DOAnchorPosY(grindstone.anchoredPosition.y - diff, 0.08f)).Append(grindstone.DOAnchorPosY(grindstone.anchoredPosition.y, 0.08f));
        }
        else
        {
            uiFeedbackSequence.Append(grindstone.DOShakePosition(shakeDuration, shakeStrength, 10, 90, false, true));
            // Only the failure branch continues the chain here; on success, PlaySuccessAnimation
            // does.
            uiFeedbackSequence.OnComplete(StartNextEvent);
        }
    }

    private void PlayErrorFeedback()
    {
        // Refreshes the life icons right after a life is taken.
        SetLivesVisual();

        inputFeedbackSequence?.Kill();
        inputFeedbackSequence = DOTween.Sequence();

        // The red overlay fades in and out over feedbackFlashDuration each way.
        itemFeedback.color = new Color(redColor.r, redColor.g, redColor.b, 0.0f);

        inputFeedbackSequence.Insert(0.0f, itemFeedback.DOFade(1.0f, feedbackFlashDuration))
            .Insert(feedbackFlashDuration, itemFeedback.DOFade(0.0f, feedbackFlashDuration));
    }

    #endregion

    public override void EndMinigame()
    {
        playerAnimator.SetInteger("LeanInLevel", 0); //0 = default, 1 = mini_rot, 2 = big_rot
        grindstoneAnimator.SetTrigger("End");

        Rumbler.StopRumble();

        // Removes every explosion spawned during this run.
        for (int i = explosionParentDump.childCount - 1; i >= 0; i--)
        {
            Destroy(explosionParentDump.GetChild(i).gameObject);
        }

        playerAnimator.SetTrigger("EndMinigame");

        // Example: 5 events with 4 hits and 1 life left gives 1; 3 hits, or 0 lives left, gives
        // -1.
        result = availableLives > 0 && successfulEvents >= totalEvents - 1 ? 1 : -1; // For leeway, one missed event is still a success
        // result is set before the base call so the posted crafting outcome matches it.
        base.EndMinigame();

        UIManager.Instance.CraftingUI.transform.Find(this.gameObject.name).GetComponent<CraftingStationUI>().PostMinigameCrafting(result);
    }

    public override System.Collections.IEnumerator AnimateSkip(CraftingStationUI station)
    {
        playerAnimator.SetTrigger("StartGrindstone");
        grindstoneAnimator.SetTrigger("Start");

        // The start and end animations play without any events, so a skipped craft still shows the
        // grinding movement.
        yield return new WaitForSeconds(2.75f); // Set appropriate time to see the momvement happening

        playerAnimator.SetTrigger("EndMinigame");
        grindstoneAnimator.SetTrigger("End");

        // After waiting one frame, the wait lasts the current layer-0 state length minus 0.15 s,
        // then the base coroutine finishes the skip.
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(playerAnimator.GetCurrentAnimatorStateInfo(0).length - 0.15f); // Set appropriate time to see the momvement happening

        StartCoroutine(base.AnimateSkip(station));
    }
}
