/*
 * Runs the end-of-day recap window. During the day, AddRecapEntry tallies per-category counts in
 * the static Recap dictionary. On open, SetUI builds one DailyRecapButton row per RecapType and
 * sums the XP each row reports, then works out the final level and leftover XP up front. After the
 * opening animation, FirstFrameSetup starts PlayRecap, which reveals the rows one by one and
 * animates the XP bar through DOTween sequences. Those sequences drive the displayed fields
 * (currentXP, nextLevelXP, currentLevelDisplayed), which LateUpdate renders. Disabling the window
 * hands the final XP and level either to the level-up window or to Saving, which commits them,
 * saves and starts the next day.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using FMOD.Studio;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class DailyRecap : SimpleUIWindow
{
    /// <summary>
    /// The two row durations are also the per-row step in PlayRecap (their sum plus 0.1s) and the
    /// duration of the running "+N xp" counter.
    /// </summary>
    [Header("Animation")]
    [SerializeField] private float timeForFirstAnimation = .75f;
    [SerializeField] private float timeForSecondAnimation = 1.25f;
    /// <summary>
    /// Durations for a full fill or a full empty of the confirmation circle; ContinueToNextDay
    /// scales them by the fraction still to travel.
    /// </summary>
    [SerializeField] private float timeToFillCircle = 1f;
    [SerializeField] private float timeToEmptyCircle = 2f;
    [SerializeField] private TMPro.TextMeshProUGUI title;
    [SerializeField] private TMPro.TextMeshProUGUI level;
    [SerializeField] private Image xpBarFill;
    [SerializeField] private TMPro.TextMeshProUGUI xpShowing;
    [SerializeField] private TMPro.TextMeshProUGUI currentXPGained;
    [SerializeField] private TMPro.TextMeshProUGUI passOutPenalty;
    [Space]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private CanvasGroup scrollbar;
    [SerializeField] private Transform topBoundary;
    [SerializeField] private Transform bottomBoundary;
    [SerializeField] private GameObject simpleXPRecap;
    [SerializeField] private GameObject gridXPRecap;
    [Space]
    [SerializeField] private RecapStatusWindow recapStatusWindow;
    [Space]
    [SerializeField] private Image continueInstruction;
    [SerializeField] private Image circleConfirmation;
    
    /// <summary>
    /// XP shown within the displayed level, rewritten by tweens during playback; the player's
    /// stored XP changes only in Saving.
    /// </summary>
    private int currentXP;
    /// <summary>
    /// Running total shown as "+N xp"; it counts up per row and is set to totalXPGained on skip.
    /// </summary>
    private int xpCounted;
    /// <summary>
    /// XP needed for the displayed level; 0 means max level, which makes IncreaseXP do nothing and
    /// LateUpdate show the max text.
    /// </summary>
    private int nextLevelXP;
    /// <summary>
    /// finalXP and finalLevel are computed once in SetUI and are the values Saving commits,
    /// whatever the animation is showing.
    /// </summary>
    private int finalXP;
    private int totalXPGained;
    private int currentLevelDisplayed;
    private int finalLevel;
    /// <summary>
    /// Read in OnDisable: above zero opens the level-up window before saving.
    /// </summary>
    private int amountsOfLevelGained;
    /// <summary>
    /// Levels reached, queued while a sequence is built and dequeued by each level-up tween
    /// callback, so the label follows the bar even though currentLevelDisplayed has already jumped
    /// ahead.
    /// </summary>
    private Queue<int> levelsGoneThrough;
    
    private bool passedOut;
    private bool performedSetup;
    private Sequence xpFillSequence;
    private Sequence circleFillSequence;
    private Coroutine recapCoroutine;
    private EventInstance xpIncreaseSFXInstance;
    
    /// <summary>
    /// Static, so it outlives the window; AddRecapEntry fills it and Saving replaces it with an
    /// empty dictionary for the next day.
    /// </summary>
    public static Dictionary<RecapCategory.RecapType, RecapCategory> Recap = new();

    #region Animations
    protected override void OpenAnimation()
    {
        VerticalSlideDown(transform as RectTransform, true);
    }

    protected override void CloseAnimation()
    {
        VerticalSlideUp(transform as RectTransform, false);
    }
    
    public override bool CanBeCanceled() => false;

    public override bool PerformSetupAfterAnimation() => true;
    #endregion
    
    /// <summary>
    /// Acts only on press start; pressing during playback skips, otherwise it closes.
    /// </summary>
    public override void MainInteraction(bool start)
    {
        if (!start)
            return;
        
        if (recapCoroutine != null)
        {
            // Is in the middle of the recap, interact skips to the end
            SkipRecap();
        }
        else
        {
            // Normal interaction
            CloseUI();
        }
    }

    /// <summary>
    /// Jumps straight to the end state: it stops playback, shows every row, applies the final XP
    /// and level to the bar and label, and unlocks scrolling.
    /// </summary>
    private void SkipRecap()
    {
        if (recapCoroutine == null)
            return;
        
        StopCoroutine(recapCoroutine);
        recapCoroutine = null;
        
        float appearanceTime = .375f;
        
        DOTween.To(x => scrollbar.alpha = (int)x, 0, 1, .5f).SetUpdate(true);
        continueInstruction.DOFade(1f, appearanceTime);
        
        
        foreach (Transform child in scrollRect.content)
        {
            child.DOScale(1f, appearanceTime);
        }
        
        // Go down
        scrollRect.content.DOAnchorPosY(0f, appearanceTime);

        // The counter shows the full day's gain at once.
        xpCounted = totalXPGained;
        
        recapCoroutine = null;

        // Kill(true) completes the sequence rather than dropping it, so its tweens do not keep
        // writing the bar or currentXP after the final values below are set.
        xpFillSequence?.Kill(true);
        
        currentXP = finalXP;
        // At max level the bar is drawn full instead of dividing by the XP requirement.
        nextLevelXP = PlayerStats.XpToLevelUp(finalLevel);
        bool maxLevelNotReached = finalLevel < PlayerStats.MaxLevel;
        xpBarFill.DOFillAmount(maxLevelNotReached ? (float)finalXP / nextLevelXP : 1, appearanceTime);
        
        StopXPLoopSFX();
        
        currentLevelDisplayed = finalLevel;
        // With the queue empty, UpdateLevelDisplayed falls back to currentLevelDisplayed, which is
        // finalLevel here.
        levelsGoneThrough?.Clear();
        UpdateLevelDisplayed();
        
        // Scrolling stays locked during playback; it opens here and at the end of PlayRecap.
        scrollRect.vertical = true;
        scrollRect.movementType  = ScrollRect.MovementType.Unrestricted;
        EventSystem.current.SetSelectedGameObject(scrollbar.gameObject);
    }

    /// <summary>
    /// Hold-to-confirm circle. Fill animates to 1 and closes the window on completion, while
    /// release drains it to 0. With fillAmount 0.4, filling takes 1 × 0.6 = 0.6s and emptying takes
    /// 2 × 0.4 = 0.8s at the default durations.
    /// </summary>
    private void ContinueToNextDay(bool fill)
    {
        circleFillSequence?.Kill();
        
        // Once full, the early return leaves the circle full and keeps a second close from being
        // scheduled.
        if (circleConfirmation.fillAmount >= 1f)
            return;

        circleFillSequence = DOTween.Sequence();
        
        float actualTimeToReachValue = fill
                                        ? timeToFillCircle * (1 - circleConfirmation.fillAmount)
                                        : timeToEmptyCircle * circleConfirmation.fillAmount;
        
        circleFillSequence.Append(circleConfirmation.DOFillAmount(fill ? 1 : 0, actualTimeToReachValue));

        if (fill)
        {
            circleFillSequence.OnComplete(CloseUI);
        }
        
        circleFillSequence.SetUpdate(true);
    }

    /// <summary>
    /// Vertical scrolling is turned off before opening so rows cannot be scrolled while they
    /// animate in.
    /// </summary>
    public override void OpenUI()
    {
        scrollRect.vertical = false;
        
        base.OpenUI();
        
        PlayerStats.RemoveStatusEffects();
        
        SetUI();
    }

    /// <summary>
    /// Kills the tweens, the loop sound and the playback coroutine so none of them runs against a
    /// closed window.
    /// </summary>
    public override void CloseUI()
    {
        recapStatusWindow.Clear();
        
        circleFillSequence?.Kill();
        xpFillSequence?.Kill();
        
        StopXPLoopSFX();
        
        if (recapCoroutine != null)
        {
            StopCoroutine(recapCoroutine);
            recapCoroutine = null;
        }
        
        base.CloseUI();
    }

    /// <summary>
    /// Resets the circle and destroys the rows so the next SetUI starts from an empty content. It
    /// then continues the day flow through GameManager, because this disabled object cannot host
    /// coroutines.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        
        circleConfirmation.fillAmount = 0;
        
        foreach (Transform child in scrollRect.content)
        {
            Destroy(child.gameObject);
        }
        
        StopAllCoroutines();

        if (amountsOfLevelGained > 0)
        {
            var afterLevelUp = new UnityEvent();
            // Saving waits until the level-up window invokes this callback.
            afterLevelUp.AddListener(() => GameManager.Instance.StartCoroutine(Saving(finalXP, finalLevel, passedOut)));
            
            UIManager.Instance.LevelUpUI.OpenLevelUpWindow(amountsOfLevelGained, afterLevelUp);
        }
        else
        {
            RuntimeManager.PlayOneShot("event:/UI/Daily Recap/Level Up Select");
            GameManager.Instance.StartCoroutine(Saving(finalXP, finalLevel, passedOut));
        }
    }

    /// <summary>
    /// Static and fed by parameters, so it runs on GameManager with no reference back to this
    /// window.
    /// </summary>
    private static IEnumerator Saving(int finalXP, int finalLevel, bool passedOut)
    {
        CameraManager.Instance.SavingFeedback.gameObject.SetActive(true);
        
        yield return new WaitForSecondsRealtime(.5f);
        
        GameManager.Instance.PlayerStats.CurrentXP = finalXP;
        GameManager.Instance.PlayerStats.CurrentLevel = finalLevel;
        
        // Trigger Level Achievements
        int tierTriggered = Mathf.FloorToInt(GameManager.Instance.PlayerStats.CurrentLevel / 3f);

        if (tierTriggered >= 10)
        {
            GameManager.Instance.TriggerAchievement("ACH_LEVEL_10");
        }
        else if (tierTriggered >= 8)
        {
            GameManager.Instance.TriggerAchievement("ACH_LEVEL_8");
        }
        else if (tierTriggered >= 4)
        {
            GameManager.Instance.TriggerAchievement("ACH_LEVEL_4");
        }
        else if(tierTriggered >= 1)
        {
            GameManager.Instance.TriggerAchievement("ACH_LEVEL_1");
        }
        
        // The game info is recorded before the slot is written so it is part of the save.
        GameManager.Instance.RecordGameInfo();
        
        SaveSystem.SaveToSlot(GameManager.Instance.currentSaveSlot);
        
        yield return new WaitForSecondsRealtime(.5f);
        
        CameraManager.Instance.SavingFeedback.gameObject.SetActive(false);
        
        yield return new WaitForSecondsRealtime(1f);
        
        // Pass-out status penalties are applied after the save and the feedback delays.
        if(passedOut)
        {
            PlayerStats.ModifyStatusEffect(PlayerStats.StatusEffect.Money, -1, true);
            PlayerStats.ModifyStatusEffect(PlayerStats.StatusEffect.Energy, -1, true);
            PlayerStats.ModifyStatusEffect(PlayerStats.StatusEffect.CraftQuality, -1, true);
        }
        
        // Clears the day's tallies so the next recap starts empty.
        Recap = new Dictionary<RecapCategory.RecapType, RecapCategory>();
        GameManager.Instance.PlayerStats.SetMaxEnergy(100);
        GameManager.Instance.PlayerStats.SetEnergyPercentage(1f);
        
        // A pass-out loads the wake-up scene; otherwise the screen fades in, music resumes and the
        // sleeping animation ends a second later.
        if(passedOut)
        {
            PassOutSystem.LoadWakeUpScene();
        }
        else
        {
            CameraManager.Instance.FadeBlack(false, 2f);
            MusicAndAmbiancePlayer.Instance.PlayMusicAndAmbiance(true);
            
            yield return new WaitForSecondsRealtime(1f);
            
            PlayerController.Instance.Animator.SetBool("IsSleeping", false);
        }
    }

    /// <summary>
    /// Resets the display, applies the pass-out penalty, builds the rows and precomputes the
    /// outcome that the animation will reach.
    /// </summary>
    private void SetUI()
    {
        // Initial conditions.
        scrollbar.alpha = 0f;
        continueInstruction.color = new Color(1f, 1f, 1f, 0f);
        
        // A pass-out is detected from how the scene was loaded.
        passedOut = SceneHandler.loadingFrom == SceneHandler.LoadingFrom.PASSOUT;

        passOutPenalty.gameObject.SetActive(passedOut);
        
        if (passedOut)
        {
            GameManager.Instance.PlayerStats.ApplyRenownPenalty(10);
            
            passOutPenalty.text = DialogueManager.GetLocalizedText("Pass_Out_Penalty_Text");
            passOutPenalty.gameObject.SetActive(true);
        }

        System.Array categories = System.Enum.GetValues(typeof(RecapCategory.RecapType));

        int level = GameManager.Instance.PlayerStats.CurrentLevel;
        title.text = DialogueManager.GetLocalizedText("XP_Recap_Title")
                                    .Replace("{dayCount}", GameManager.Instance.DaysSinceStart.ToString());
        
        this.level.text = GameManager.Instance.PlayerStats.RenownTitle;
        levelsGoneThrough = new Queue<int>();
        
        currentXP = GameManager.Instance.PlayerStats.CurrentXP;
        // At max level the requirement is 0 and the bar is drawn full.
        nextLevelXP = level < PlayerStats.MaxLevel ? PlayerStats.XpToLevelUp(level) : 0;
        xpCounted = totalXPGained = 0;
        xpBarFill.fillAmount = nextLevelXP <= 0 ? 1 : (float)currentXP / nextLevelXP;
        
        // Walks the enum backwards, so rows are parented in reverse order (Clouds first,
        // Characters last), and PlayRecap reveals them in that child order.
        for (int i = categories.Length - 1; i >= 0; i--)
        {
            RecapCategory.RecapType type = (RecapCategory.RecapType)categories.GetValue(i);
            
            // Categories with no entries still get a row, passed null data.
            bool recapIsDone = Recap.ContainsKey(type);
            var instance = Instantiate(ShouldHaveGrid(type) ? gridXPRecap : simpleXPRecap, scrollRect.content);
            instance.name = type.ToString();
            
            DailyRecapButton recapButton = instance.GetComponent<DailyRecapButton>();
            recapButton.SetButton(type, recapIsDone ? Recap[type] : null, scrollRect,
                new[]{topBoundary.position, bottomBoundary.position}, passedOut, recapStatusWindow);
            
            // Each row reports its own XP; the sum drives both the final-level math and the
            // animation.
            totalXPGained += recapButton.XPToGain;
        }
        
        amountsOfLevelGained = 0;

        currentLevelDisplayed = finalLevel = level;
        finalXP = currentXP;

        // Spends the total gain level by level. For example, with level 3, currentXP 40,
        // requirement 100 and a gain of 180, xp becomes 220. That reaches level 4 with 120 left,
        // and if XpToLevelUp(4) were 150 the loop stops, so finalXP is 120.
        if (nextLevelXP > 0 && level < PlayerStats.MaxLevel)
        {
            int xp = currentXP + totalXPGained;
            currentLevelDisplayed = finalLevel = level = GameManager.Instance.PlayerStats.CurrentLevel;
            
            // The loop also stops at MaxLevel, and any surplus XP stays in finalXP.
            for(int currentLevelXP = nextLevelXP; xp >= currentLevelXP && finalLevel < PlayerStats.MaxLevel; xp -= currentLevelXP, currentLevelXP = PlayerStats.XpToLevelUp(finalLevel))
            {
                finalLevel++;
                amountsOfLevelGained++;
            }
            
            finalXP = xp;
        }

        // Clamped during playback; skip and playback end switch it to Unrestricted.
        scrollRect.movementType  = ScrollRect.MovementType.Clamped;
    }
    
    /// <summary>
    /// These three types use the grid prefab, which can show per-sprite tallies; all others use the
    /// simple row.
    /// </summary>
    private bool ShouldHaveGrid(RecapCategory.RecapType type)
    {
        return type == RecapCategory.RecapType.Characters || 
               type == RecapCategory.RecapType.Crafted ||
               type == RecapCategory.RecapType.Minigames;
    }
    
    /// <summary>
    /// Moves the content to content height plus 150 above its anchor, then starts playback;
    /// recapCoroutine being non-null is what makes MainInteraction skip instead of close.
    /// </summary>
    public override void FirstFrameSetup()
    {
        base.FirstFrameSetup();
        
        // Go to the top
        scrollRect.content.localPosition = new Vector3(scrollRect.content.localPosition.x, scrollRect.content.sizeDelta.y + 150f, scrollRect.content.localPosition.z);
        
        recapCoroutine = StartCoroutine(PlayRecap());
    }
    
    /// <summary>
    /// Reveals each row and starts its XP animation, waiting both row durations plus 0.1s before
    /// moving on.
    /// </summary>
    private IEnumerator PlayRecap()
    {
        scrollbar.alpha = 0;
        
        foreach (Transform child in scrollRect.content)
        {
            DailyRecapButton recapButton = child.GetComponent<DailyRecapButton>();
            
            recapButton.ShowButton(timeForFirstAnimation, timeForSecondAnimation).SetUpdate(true);
            
            // Rows with no XP, or any row once max level is reached, leave the bar untouched.
            if (recapButton.XPToGain > 0 && nextLevelXP > 0)
            {
                // 1.5s is the time for an empty-to-full bar; partial fills are scaled from it.
                IncreaseXP(recapButton.XPToGain, 1.5f);
            }
            
            yield return new WaitForSecondsRealtime(timeForFirstAnimation + timeForSecondAnimation + .1f);
        }
        
        DOTween.To(x => scrollbar.alpha = (int)x, 0, 1, .5f).SetUpdate(true);
        continueInstruction.DOFade(1f, .5f);
        
        scrollRect.vertical = true;
        scrollRect.movementType  = ScrollRect.MovementType.Unrestricted;
        EventSystem.current.SetSelectedGameObject(scrollbar.gameObject);
        
        // Clearing the handle switches MainInteraction from skipping to closing.
        recapCoroutine = null;
    }

    /// <summary>
    /// Builds one sequence for a single gain. Bar tweens are appended in order, while the currentXP
    /// number tweens are inserted at absolute times. Any previous sequence is completed first. For
    /// example, with currentXP 40, requirement 100 and a gain of 180, the first fill takes 1.5 −
    /// 0.4 × 1.5 = 0.9s, then the bar drains in 0.25s and 120 XP is carried forward.
    /// </summary>
    private void IncreaseXP(float xpToGain, float timeToFillFullBar)
    {
        if (nextLevelXP <= 0)
            return;
        
        xpFillSequence?.Kill(true);
        xpFillSequence = DOTween.Sequence();
        
        StartXPLoopSFX();
        
        float accumulativeXP = currentXP + xpToGain;
        // The first level-up starts from a partly filled bar, so its duration covers only the
        // remaining fraction.
        if (accumulativeXP >= nextLevelXP)
        {
            // First level up is special
            float indexOfBarStart = (float) currentXP / nextLevelXP;
            float fillBarForFirstLevelUp = timeToFillFullBar - indexOfBarStart * timeToFillFullBar;

            float levelUpXP = nextLevelXP;
            int loopRunned = 0;
            
            xpFillSequence.Append(DOTween.To(x => xpBarFill.fillAmount = x, xpBarFill.fillAmount, 1, fillBarForFirstLevelUp)
                                         .OnComplete(() =>
                                         {
                                             RuntimeManager.PlayOneShot("event:/UI/Daily Recap/Level Up");
                                             UpdateLevelDisplayed();
                                         }))
                          .Append(DOTween.To(x => xpBarFill.fillAmount = x, 1, 0,  .25f));
            
            // Counts the number up to the requirement alongside the first fill.
            xpFillSequence.Insert(0, DOTween.To(x => currentXP = Mathf.RoundToInt(x),
                currentXP, levelUpXP, fillBarForFirstLevelUp));

            // The displayed level advances when the sequence is built; the label waits for the
            // tween callback, which dequeues this value.
            currentLevelDisplayed++;
            
            levelsGoneThrough.Enqueue(currentLevelDisplayed);
            
            accumulativeXP -= levelUpXP;
            levelUpXP = PlayerStats.XpToLevelUp(currentLevelDisplayed);
            // Reaching MaxLevel sets the requirement to 0, which later draws a full bar and stops
            // further gains.
            nextLevelXP = currentLevelDisplayed < PlayerStats.MaxLevel ? Mathf.RoundToInt(levelUpXP) : 0;
            
            // Each further whole level adds a full 0-to-1 fill and a 0.25s drain.
            while (accumulativeXP >= levelUpXP && currentLevelDisplayed < PlayerStats.MaxLevel)
            {
                // Level up with full bar
                accumulativeXP -= levelUpXP;
                xpFillSequence.Append(DOTween.To(x => xpBarFill.fillAmount = x, 0,  1, timeToFillFullBar)
                                             .OnComplete(() =>
                                             {
                                                 RuntimeManager.PlayOneShot("event:/UI/Daily Recap/Level Up");
                                                 UpdateLevelDisplayed();
                                             }))
                              .Append(DOTween.To(x => xpBarFill.fillAmount = x, 1, 0,  .25f));
                
                // Each number tween is placed after the first fill plus one fill-and-drain cycle
                // per earlier loop.
                xpFillSequence.Insert(fillBarForFirstLevelUp + (timeToFillFullBar + .25f) * loopRunned, 
                                 DOTween.To(x => currentXP = Mathf.RoundToInt(x),
                                             0, levelUpXP, fillBarForFirstLevelUp));
                
                currentLevelDisplayed++;
                
                levelsGoneThrough.Enqueue(currentLevelDisplayed);
                
                levelUpXP = PlayerStats.XpToLevelUp(currentLevelDisplayed);
                nextLevelXP = currentLevelDisplayed < PlayerStats.MaxLevel ? Mathf.RoundToInt(levelUpXP) : 0;
                
                loopRunned++;
            }
            
            // Expand box for the remaining xp.
            float fillToReachXP = nextLevelXP > 0 ? accumulativeXP / levelUpXP : 1;
            float timeToTillThatXP = timeToFillFullBar * fillToReachXP;
            
            xpFillSequence.Append( DOTween.To(x => xpBarFill.fillAmount = x, 0,  fillToReachXP, timeToTillThatXP));
            
            xpFillSequence.Insert(fillBarForFirstLevelUp + timeToFillFullBar* loopRunned , DOTween.To(x => currentXP = Mathf.RoundToInt(x),
                0, accumulativeXP, timeToTillThatXP));
        }
        else
        {
            // If I am not leveling up, no need to time to correctly show the level up time.

            float fillToReachXP = accumulativeXP / nextLevelXP;
            // Duration is proportional to the target fraction: reaching 0.9 takes 0.9 × 1.5 =
            // 1.35s.
            float timeToTillThatXP = fillToReachXP * timeToFillFullBar;
            
            xpFillSequence.Append( DOTween.To(x => xpBarFill.fillAmount = x, xpBarFill.fillAmount,  fillToReachXP, timeToTillThatXP))
                          .Insert(0, DOTween.To(x => currentXP = Mathf.RoundToInt(x),
                              currentXP, accumulativeXP, timeToTillThatXP));
        }
        
        // The "+N xp" counter runs over the row's reveal time, independently of the bar's
        // duration.
        xpFillSequence.Insert(0, DOTween.To(x => xpCounted = (int)x,
            xpCounted, xpCounted + xpToGain, timeForFirstAnimation + timeForSecondAnimation));
        
        
        // The loop sound ends with the sequence; SetUpdate(true) lets the tweens run on unscaled
        // time.
        xpFillSequence.OnComplete(StopXPLoopSFX);
        xpFillSequence.SetUpdate(true);
    }

    /// <summary>
    /// Shows the oldest queued level, or the current one when the queue is empty. Level 7 gives
    /// tier 2 and numeral 7 % 3 + 1 = 2, so the label is the Renown_2 text plus II; max level shows
    /// the title without a numeral.
    /// </summary>
    private void UpdateLevelDisplayed()
    {
        int levelToShow = levelsGoneThrough == null || levelsGoneThrough.Count == 0
                              ? currentLevelDisplayed
                              : levelsGoneThrough.Dequeue();
        
        int tier = Mathf.FloorToInt(levelToShow / 3f);
        string renown = levelToShow == PlayerStats.MaxLevel ? 
                            DialogueManager.GetLocalizedText($"Renown_{tier}") : 
                            DialogueManager.GetLocalizedText($"Renown_{tier}") + " " + WTIHDialogueUI.ToRoman(levelToShow % 3 + 1);
        
        level.text = renown;
    }
    
    /// <summary>
    /// The validity check keeps one loop instance at a time, even though IncreaseXP calls this for
    /// every gain.
    /// </summary>
    private void StartXPLoopSFX()
    {
        if (xpIncreaseSFXInstance.isValid()) 
            return;
        
        xpIncreaseSFXInstance = RuntimeManager.CreateInstance("event:/UI/Daily Recap/Level Up XP");
        xpIncreaseSFXInstance.start();
    }
    
    /// <summary>
    /// Lets the loop fade out and releases the instance; the check makes repeated calls harmless.
    /// </summary>
    private void StopXPLoopSFX()
    {
        if (!xpIncreaseSFXInstance.isValid())
            return;

        xpIncreaseSFXInstance.stop(STOP_MODE.ALLOWFADEOUT);
        xpIncreaseSFXInstance.release();
    }
    
    /// <summary>
    /// Redraws the XP text every frame from the fields that tweens and skips change, so no tween
    /// has to update text itself.
    /// </summary>
    protected override void LateUpdate()
    {
        bool maxLevelReached = nextLevelXP <= 0 || currentLevelDisplayed == PlayerStats.MaxLevel;
        xpShowing.text = maxLevelReached ? "" : currentXP + "/" + nextLevelXP;
        currentXPGained.text = maxLevelReached ? DialogueManager.GetLocalizedText("Max_Text") : 
                                                 "+" + xpCounted + " xp";
        
    }
    
    /// <summary>
    /// Creates the category on its first entry, then adds to it.
    /// </summary>
    public static void AddRecapEntry(RecapCategory.RecapType type, Sprite associatedSprite = null, int quantity = 1)
    {
        if (!Recap.ContainsKey(type))
        {
            Recap.Add(type, new RecapCategory());
        }
        
        Recap[type].AddEntry(associatedSprite, quantity);
    }
}

[System.Serializable]
public class RecapCategory
{
    /// <summary>
    /// Declaration order sets row order, which SetUI reverses.
    /// </summary>
    public enum RecapType
    {
        Characters, Quests, Buildings, Minigames, Orders, Crafted, Tiles, Clouds
    }
    
    /// <summary>
    /// count is the total quantity; gridElements tallies the quantity per sprite.
    /// </summary>
    public int count;
    public Dictionary<Sprite, int> gridElements;
    
    public RecapCategory()
    {
        count = 0;
        gridElements = new Dictionary<Sprite, int>();
    }
    
    /// <summary>
    /// count always grows by quantity; an entry with no sprite adds to count but to no grid tally.
    /// </summary>
    public void AddEntry(Sprite associatedSprite = null, int quantity = 1)
    {
        count += quantity;
        
        if (associatedSprite == null)
            return;
        
        if (!gridElements.ContainsKey(associatedSprite))
        {
            gridElements.Add(associatedSprite, 0);
        }
        
        gridElements[associatedSprite] += quantity;
    }
    
    /// <summary>
    /// Float XP weight per recap type; Tiles and Clouds carry fractional values.
    /// </summary>
    public static readonly Dictionary<RecapType, float> XPLinked = new()
    {
        { RecapType.Characters, 5f },
        { RecapType.Quests, 10f },
        { RecapType.Buildings, 5f },
        { RecapType.Minigames, 1f },
        { RecapType.Orders, 5f },
        { RecapType.Crafted, 1f },
        { RecapType.Tiles, .1f },
        { RecapType.Clouds, .5f },
    };
}
