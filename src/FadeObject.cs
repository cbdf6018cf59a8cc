/*
 * Fades whichever of a sprite and a UI image is assigned toward a target alpha over timeToFade,
 * using a separate DOTween tween for each.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FadeObject : MonoBehaviour
{
    [SerializeField] private SpriteRenderer sprite;
    [SerializeField] private Image uiImage;

    [SerializeField] private float timeToFade;

    public void FadeElement(float targetFade)
    {
        if (sprite != null) sprite.DOFade(targetFade, timeToFade);

        if (uiImage != null) uiImage.DOFade(targetFade, timeToFade);
    }

}
