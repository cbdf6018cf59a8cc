/*
 * Shows a localized label and pulses its RectTransform scale between 1 and 1.1 in an endless yoyo
 * loop while enabled, killing the tween on disable.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;

public class PulseFX : MonoBehaviour
{
    Sequence pulseAnimation;

    [SerializeField] RectTransform rectTransform;
    [SerializeField] TextMeshProUGUI text;
    [SerializeField] string localizedText;

    void OnEnable()
    {
        text.text = DialogueManager.GetLocalizedText(localizedText);
        PulseAnimation();
    }

    void OnDisable()
    {
        pulseAnimation?.Kill();
    }

    public void PulseAnimation()
    {
        // Kills any running pulse first, so repeated calls do not stack sequences.
        pulseAnimation?.Kill();

        pulseAnimation = DOTween.Sequence();

        pulseAnimation
            .Append(rectTransform.DOScale(1.1f, 0.3f))
            .Append(rectTransform.DOScale(1f, 0.3f))
            .SetLoops(-1, LoopType.Yoyo);
    }
}
