/*
 * Shows achievement banners one at a time. AddAchievementToShow queues a title and subtitle pair
 * and starts playback if nothing is playing. ShowNextAchievement takes the next pair and runs a
 * slide-and-fade tween sequence, and when that sequence finishes it calls itself again for any
 * pair still waiting. The WorldUIManager.OnActivatedAlerts event also calls ShowNextAchievement.
 * LateUpdate watches the quest HUD's alpha across frames and hides the banner while that HUD stays
 * hidden.
 */
using DG.Tweening;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class AchievementWindow : MonoBehaviour
{
    RectTransform rectTransform;

    [SerializeField] CanvasGroup canvas;
    [SerializeField] CanvasGroup questHUD;
    [SerializeField] TextMeshProUGUI titleText;
    [SerializeField] TextMeshProUGUI subtitleText;

    [Space]
    [SerializeField] float slideDuration;
    [SerializeField] float pauseDuration;

    [Space]
    [SerializeField] EventReference OnStartSFX;

    float lastQuestHUDAlpha;

    Sequence showing;

    /// <summary>
    /// Titles and subtitles are always enqueued and dequeued together, so both queues hold the same
    /// count. They stay null until the first AddAchievementToShow.
    /// </summary>
    Queue<string> titlesQueue, subtitlesQueue;

    void Awake()
    {
        WorldUIManager.OnActivatedAlerts += ShowNextAchievement;
    }

    void OnDestroy()
    {
        WorldUIManager.OnActivatedAlerts -= ShowNextAchievement;
    }

    void LateUpdate()
    {
        // Force close the HUD if the quest interface starts playing to avoid conflicts between the animations.
        if (lastQuestHUDAlpha < 0.5f && questHUD.alpha < 0.5f && canvas.alpha > 0.5f)
        {
            if (showing != null && showing.IsPlaying())
                showing.Kill();
            canvas.alpha = 0;
        }

        lastQuestHUDAlpha = questHUD.alpha;
    }

    public void AddAchievementToShow(string title, string subtitle)
    {
        // The RectTransform is cached here and not in Awake. ShowNextAchievement relies on it, and
        // it only gets past its empty-queue check after this method has run.
        if (rectTransform == null)
            rectTransform = transform as RectTransform;

        if (titlesQueue == null)
            titlesQueue = new Queue<string>();

        if (subtitlesQueue == null)
            subtitlesQueue = new Queue<string>();

        titlesQueue.Enqueue(title);
        subtitlesQueue.Enqueue(subtitle);

        if (showing == null || !showing.IsPlaying())
            ShowNextAchievement();
    }

    void ShowNextAchievement()
    {
        // This return covers an alert event raised before anything was queued, while the queues
        // are still null.
        if (titlesQueue == null || titlesQueue.Count <= 0) { return; }
        if (showing != null) showing.Kill();

        string titleString = titlesQueue.Dequeue();
        string subtitleString = subtitlesQueue.Dequeue();

        titleText.text = titleString;
        subtitleText.text = subtitleString;

        // Each banner starts at y = 90 with zero alpha and slides to y = -75 while fading in over
        // 80% of slideDuration. It then holds for pauseDuration and fades out over slideDuration.
        // For example, slideDuration 0.5 with pauseDuration 2 gives a 0.4 s fade-in and 3 s in
        // total.
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, 90);
        canvas.alpha = 0;

        showing = DOTween.Sequence()
            .Append(rectTransform.DOAnchorPosY(-75, slideDuration)).Insert(0, canvas.DOFade(1f, slideDuration * 0.8f))
            .AppendInterval(pauseDuration)
            .Append(canvas.DOFade(0f, slideDuration))
            .OnComplete(() =>
            {
                if (titlesQueue.Count != 0)
                    ShowNextAchievement();
            });

        showing.Play();

        // The start sound plays only if the quest HUD's alpha on the last frame was above 0.125.
        if (!OnStartSFX.IsNull && lastQuestHUDAlpha > 0.125f)
            RuntimeManager.PlayOneShot(OnStartSFX);
    }
}
