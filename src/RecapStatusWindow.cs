/*
 * Shows a growing column of status icons and animates the panel upward to fit them. Each added
 * icon queues a paused slide sequence. StartNextSequence plays queued sequences one at a time, and
 * each finished sequence calls it again to chain to the next. Adding an icon does not start
 * playback itself, so StartNextSequence must be called to begin. Clear drops the queue, slides the
 * panel down and destroys the icons.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RecapStatusWindow : MonoBehaviour
{
    [SerializeField] private RectTransform container;

    [SerializeField] private float verticalBorder = 35;

    [SerializeField] private float timeToSlide;
    [SerializeField] private float timeToExpand;

    private VerticalLayoutGroup layoutGroup;

    private RectTransform rectTransform;

    private Queue<Sequence> sequencesToPlay;

    private Sequence currentAnimationPlaying;

    private void Awake()
    {
        layoutGroup = container.GetComponent<VerticalLayoutGroup>();
        rectTransform = GetComponent<RectTransform>();
    }

    public void AddStatusInRecap(Sprite statusIcon)
    {
        // Icons are built in code as 96 by 96 images; the same 96 is used in the height sums
        // below.
        GameObject newIconSlot = new(statusIcon.name);
        RectTransform rect = newIconSlot.AddComponent<RectTransform>();
        rect.SetParent(container);
        rect.localScale = Vector3.one;
        rect.sizeDelta = new Vector2(96, 96);
        Image image = newIconSlot.AddComponent<Image>();
        image.sprite = statusIcon;

        AddNewSequence();
    }

    private void OnDisable()
    {
        // Completes any running slide at once instead of leaving the panel partway.
        currentAnimationPlaying?.Kill(true);
    }

    public void Clear()
    {
        // Pending slides are dropped so they cannot replay after the clear.
        sequencesToPlay?.Clear();
        currentAnimationPlaying?.Kill();

        currentAnimationPlaying = DOTween.Sequence();

        currentAnimationPlaying.Append(rectTransform.DOAnchorPosY(-100, timeToSlide)).OnComplete(()=> {
            foreach(Transform t in container)
                Destroy(t.gameObject);
        });
    }

    private void AddNewSequence()
    {
        Sequence sequence = DOTween.Sequence();

        // The first icon resets the panel to Y 0 and slides it to one icon plus two borders. With
        // a border of 35, that is 166.
        if (container.childCount == 1)
        {
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, 0);
            sequence.Append(rectTransform.DOAnchorPosY(96 + verticalBorder * 2, timeToSlide));
        }else{
            
            // The height counts the icons at the time this sequence is queued. For example, 3
            // icons with spacing 10 and border 35 give 3 × 106 + 70 = 388.
            float endValue = container.childCount * (96 + layoutGroup.spacing) + verticalBorder * 2;

            sequence.Append(rectTransform.DOAnchorPosY(endValue, timeToExpand));
        }

        // The sequence is created paused so that it waits for its turn in the queue.
        sequence.Pause();

        sequence.OnComplete(StartNextSequence);

        sequencesToPlay ??= new();

        sequencesToPlay.Enqueue(sequence);
    }

    public void StartNextSequence()
    {
        // Does nothing if the queue is empty or a sequence is still playing; the running
        // sequence's OnComplete will call back here.
        if (sequencesToPlay == null || sequencesToPlay.Count == 0 || (currentAnimationPlaying != null && currentAnimationPlaying.IsPlaying()))
            return;

        currentAnimationPlaying = sequencesToPlay.Dequeue();
        currentAnimationPlaying.Play();
    }
}
