/*
 * Fades a sprite in or out and animates the Light2D components beneath it with DOTween. OnEnable
 * collects the child lights and starts a looping pulse. Activate enables the object before a fade
 * in, and after a fade out disables it once the tween completes. Each sequence is killed before it
 * is rebuilt and again in OnDisable, so an old tween does not keep writing to the sprite or
 * lights.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class ActivationFadeObject : MonoBehaviour
{

    [SerializeField] private float timeToFade;
    [SerializeField] private SpriteRenderer sprite;

    [Space]
    [SerializeField] private float minLightIntensity;
    [SerializeField] private float maxLightIntensity;

    private Sequence fadeSequence;
    private Sequence lightSequence;

    private Light2D[] lights;

    private void OnEnable()
    {
        if (sprite == null) sprite = GetComponent<SpriteRenderer>();

        lights = GetComponentsInChildren<Light2D>();

        AnimateLighting(true);
    }

    private void OnDisable()
    {
        fadeSequence?.Kill();
        lightSequence?.Kill();
    }

    public void Activate(bool show)
    {
        if (show) gameObject.SetActive(true);

        if (sprite == null) return;

        fadeSequence?.Kill();

        fadeSequence = DOTween.Sequence();

        // The alpha is reset to the starting end of the fade, so a repeated call restarts from
        // fully hidden or fully shown rather than from the current alpha.
        sprite.color = new Color(1, 1, 1, show ? 0 : 1);

        fadeSequence.Append(sprite.DOFade(show ? 1 : 0, timeToFade));

        if (!show) fadeSequence.OnComplete(() => gameObject.SetActive(false));

        if (lights != null) AnimateLighting(show);
    }

    private void AnimateLighting(bool show)
    {
        lightSequence?.Kill();

        lightSequence = DOTween.Sequence();

        foreach (Light2D light in lights)
        {
            if (show)
            {
                // Each pulse lasts timeToFade: with 2 seconds, the light rises to
                // maxLightIntensity over 1 second, falls to minLightIntensity over the next, and
                // repeats forever.
                float timeDiv = timeToFade / 2;
                lightSequence.Insert(0, DOTween.To(() => light.intensity, x => light.intensity = x, maxLightIntensity, timeDiv)).Insert(timeDiv, DOTween.To(() => light.intensity, x => light.intensity = x, minLightIntensity, timeDiv));
                lightSequence.SetLoops(-1);
            }
            else
            {
                lightSequence.Insert(0, DOTween.To(() => light.intensity, x => light.intensity = x, 0, timeToFade));
            }
        }
    }

}
