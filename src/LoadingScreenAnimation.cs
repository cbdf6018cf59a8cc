/*
 * Fades a loading screen canvas in and out while playing a random image animation. Only one fade
 * coroutine runs at a time, so a new Show call cancels the previous one.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Elendow.SpritedowAnimator;
using UnityEngine;

public class LoadingScreenAnimation : MonoBehaviour
{
    [SerializeField] CanvasGroup canvas;
    [SerializeField] CanvasGroup loadingImageCanvas;
    [SerializeField] UIAnimator loadingImage;

    Coroutine animationCoroutine;

    public static bool BlockAnimation = false;

    /// <summary>
    /// Loading screen animation
    /// </summary>
    /// <param name="show">True to show loading screen and play animation</param>
    public void Show(bool show)
    {
        // BlockAnimation swallows exactly one Show call and then resets itself.
        if(BlockAnimation)
        {
            BlockAnimation = false;
            return;
        }
        if(animationCoroutine != null)
        {
            StopCoroutine(animationCoroutine);
        }
        animationCoroutine = StartCoroutine(show ? ShowAnimation() : CloseAnimation());
    }

    IEnumerator ShowAnimation()
    {
        loadingImageCanvas.alpha = 0f;

        loadingImage.PlayRandom();

        // Delayed image fade in
        DOTween.To(() => loadingImageCanvas.alpha,
                    x => loadingImageCanvas.alpha = x,
                    1f,
                    1f).SetDelay(0.5f).SetUpdate(UpdateType.Fixed);

        // Adds fixedDeltaTime on each physics step, so the canvas reaches full opacity after about
        // one second of scaled time. The image fade starts half a second in.
        while (canvas.alpha < 1f)
        {
            canvas.alpha += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
    }

    IEnumerator CloseAnimation()
    {
        // The canvas is already nearly hidden, so there is nothing to close.
        if(canvas.alpha < 0.1f)
        {
            yield break;
        }

        // The screen stays up one real-time second, and in a WorldMap scene until
        // CloudCover.Generated is true, before a one-second fade-out. The animator stops once
        // alpha drops below 0.1.
        yield return new WaitForSecondsRealtime(1f);

        if(SceneHandler.GetCurrentScene().name.Contains("WorldMap"))
        {
            yield return new WaitUntil(() => CloudCover.Generated);         // If in world map, wait for cloud cover to generate map
        }

        DOTween.To(() => canvas.alpha,
                    x => canvas.alpha = x,
                    0f,
                    1f);

        yield return new WaitUntil(() => canvas.alpha < 0.1f);

        loadingImage.Stop();
    }
}
