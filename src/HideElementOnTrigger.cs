/*
 * Fades a sprite and its extra sprites in or out when an object tagged Player enters or leaves
 * this 2D trigger. hideSetting chooses which event hides them, and the other event reveals them.
 * startHidden sets the initial alpha.
 */
using DG.Tweening;
using UnityEngine;

public class HideElementOnTrigger : MonoBehaviour
{
    private enum HideSetting { OnEnter, OnExit}

    [SerializeField] private HideSetting hideSetting;
    [SerializeField] private float fadeTime = 0.25f;
    [SerializeField] private bool startHidden = true;

    [Space, SerializeField] private SpriteRenderer[] extrasToReveal;

    private SpriteRenderer elementSprite;
    private Sequence animationSequence;

    private void Awake()
    {
        elementSprite = GetComponent<SpriteRenderer>();
        // The colour is reset to white, which replaces any tint already on the renderers.
        elementSprite.color = new Color(1, 1, 1, startHidden ? 0 : 1);

        foreach (SpriteRenderer sprite in extrasToReveal)
        {
            sprite.color = new Color(1, 1, 1, startHidden ? 0 : 1);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            HideElement(hideSetting == HideSetting.OnEnter);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            HideElement(hideSetting == HideSetting.OnExit);
        }
    }

    private void HideElement(bool shouldFadeAway)
    {
        float targetAlpha = shouldFadeAway ? 0 : 1;

        // Killing the running sequence stops an earlier fade from fighting this one when the
        // player crosses the trigger quickly.
        animationSequence?.Kill();
        animationSequence = DOTween.Sequence();

        // Inserting at time 0 runs every fade in parallel over fadeTime.
        animationSequence.Insert(0, elementSprite.DOFade(targetAlpha, fadeTime));

        foreach (SpriteRenderer sprite in extrasToReveal)
        {
            animationSequence.Insert(0, sprite.DOFade(targetAlpha, fadeTime));
        }
    }
}
