/*
 * Runs a series of quick-time events, each appearing after a random 0.5–1 s delay and open for the
 * difficulty's time window. A single coroutine handle is reused for both the delay before an event
 * and the timeout during it. A press or timeout ends the event, counts it, and plays a coloured
 * flash; when the flash completes, the next event is scheduled and the total is checked. At the
 * end, the success ratio is compared to the difficulty's threshold, setting result to 1 or -1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.InputSystem;

public class QTEMinigame : Minigame
{
    #region Inspector Variables
    [SerializeField]
    private bool isCraftingMinigame;
    [SerializeField]
    private QTEEvent QTEObject;
    [SerializeField]
    private float QTEFeedbackPressAnimationTime = 0.2f;
    [SerializeField]
    private float QTEFeedbackReleaseAnimationTime = 0.2f;

    [Header("Difficulty Settings")]
    [SerializeField]
    private int[] eventsToPlay;
    [SerializeField]
    private float[] timeToPress;
    [SerializeField]
    private float[] successRateToAchieve;
    #endregion

    #region Class Variables
    private SpriteRenderer objectSprite;
    private bool canPressQTE;

    private int totalEvents;
    private int eventsPlayed;
    private int eventsSuccessful;

    private Sequence feedbackSequence;
    private Coroutine eventSequencing;
    #endregion

    #region Inherited Functions

    public override void Awake()
    {
        base.Awake();
        objectSprite = GetComponent<SpriteRenderer>();
    }

    public override void PrepareForStart()
    {
        base.PrepareForStart();

        eventsPlayed = 0;
        eventsSuccessful = 0;
        QTEObject.ResetIndex();
        canPressQTE = false;
    }
    public override void StartMinigame()
    {
        base.StartMinigame();
        // start=true makes the coroutine open an event after the delay instead of ending one.
        eventSequencing = StartCoroutine(QTEEventSequencing(Random.Range(0.5f, 1f),true));
    }
    private void StartQTEEvent()
    {
        QTEObject.StartNewEvent(timeToPress[difficulty]);
        canPressQTE = true;
        // Replaces the delay coroutine with a timeout that ends the event as a failure after the
        // same window the timer shows.
        if (eventSequencing != null)
            StopCoroutine(eventSequencing);

        eventSequencing = StartCoroutine(QTEEventSequencing(timeToPress[difficulty]));
    }
    IEnumerator QTEEventSequencing(float time, bool start = false)
    {
        yield return new WaitForSeconds(time);
        if (start)
            StartQTEEvent();
        else
            EndQTEEvent(false);
    }
    public void EndQTEEvent(bool isSuccess = false)
    {
        // Closing input first keeps a second press from scoring the same event twice.
        canPressQTE = false;

        if (eventSequencing != null)
            StopCoroutine(eventSequencing);

        if (isSuccess)
            eventsSuccessful++;
        eventsPlayed++;

        QTESuccessFeedback(isSuccess);
    }
    protected virtual void QTESuccessFeedback(bool success)
    {
        PlayOneShotSFX(success ? 1 : 0);

        // Kill(true) completes the previous flash, running its OnComplete, so an interrupted flash
        // still ends its event and schedules the next.
        if (feedbackSequence != null)
            feedbackSequence.Kill(true);
        feedbackSequence = DOTween.Sequence();

        Color color = success ? Color.green : Color.red;

        feedbackSequence.Append(QTEObject.CurrentKey.DOColor(color, QTEFeedbackPressAnimationTime)).Append(QTEObject.CurrentKey.DOColor(Color.white, QTEFeedbackReleaseAnimationTime)).OnComplete(() =>
        {
            QTEObject.EndCurrentEvent();
            // The next event is scheduled before the end check; EndMinigame stops this coroutine
            // when the count is reached.
            eventSequencing = StartCoroutine(QTEEventSequencing(Random.Range(0.5f, 1f), true));
            CheckMinigameEnd();
        });
    }

    public override void PlayerAction()
    {
        if (canPressQTE)
        {
            // IsCorrectInput checks only the key shown, so any other key of this action counts as
            // a miss.
            EndQTEEvent(QTEObject.IsCorrectInput());

            QTEObject.ShowTimer(false);
            QTEObject.CurrentButtonPrompt.AnimateButton(true,true, QTEFeedbackPressAnimationTime, QTEFeedbackReleaseAnimationTime);
        }
    }

    public override void EndMinigame()
    {
        if (eventSequencing != null)
        {
            StopCoroutine(eventSequencing);
            eventSequencing = null;
        }

        playerAnimator.SetTrigger("EndMinigame");
        SetSuccess();
        // base.EndMinigame runs only for crafting minigames; others just trigger the animation and
        // set result.
        if (isCraftingMinigame)
            base.EndMinigame();
    }
    #endregion

    #region Specific Functions
    private void SetSuccess()
    {
        // Example: 7 of 10 gives 0.7, passing a 0.7 threshold but failing 0.75. With zero events
        // played the division is NaN and the comparison is false, giving -1.
        if ((float)eventsSuccessful / (float)eventsPlayed >= successRateToAchieve[difficulty])
            result = 1;
        else
            result = -1;
    }
    void CheckMinigameEnd()
    {
        // eventsToPlay, timeToPress and successRateToAchieve are indexed by difficulty without
        // clamping, so each needs an entry for every difficulty used.
        if (eventsPlayed >= eventsToPlay[difficulty])
            EndMinigame();
    }
    #endregion
}
