/*
 * Whenever this object is enabled, it fills any animator field that holds no reference from
 * components on the same object, then calls PlayRandom on each animator it has.
 */
using Elendow.SpritedowAnimator;
using UnityEngine;

public class RandomStartAnimation : MonoBehaviour
{
    [SerializeField] private SpriteAnimator spriteAnimator;
    [SerializeField] private UIAnimator uiAnimator;

    private void OnEnable()
    {
        if (spriteAnimator is null)
        {
            spriteAnimator = GetComponent<SpriteAnimator>();
        }

        if (uiAnimator is null)
        {
            uiAnimator = GetComponent<UIAnimator>();
        }

        // Each animator is optional, so both, one or neither may play.
        if (spriteAnimator != null)
        {
            spriteAnimator.PlayRandom(false, false);
        }

        if (uiAnimator != null)
        {
            uiAnimator.PlayRandom(false, false);
        }
    }

    public void Show(bool show)
    {
    }
}
