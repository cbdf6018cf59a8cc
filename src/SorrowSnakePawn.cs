using UnityEngine;
using DG.Tweening;

/// <summary>
/// Controller for Sorrow, the snake. Only visible when the player is poisoned enough.
/// </summary>
public class SorrowSnakePawn : SpeakerPawn
{
    /// <summary>
    /// Starts true, so on the first frame below the threshold the sprite fades out instead of
    /// appearing at once.
    /// </summary>
    private bool isVisible = true;


    private DG.Tweening.Sequence fadeInSequence;

    private void LateUpdate()
    {
        SetVisibility(GameManager.Instance.PlayerStats.PoisonedLevel >= 0.65f);
    }

    /// <summary>
    /// Fades the sprite in or out. Always visible during a conversation.
    /// </summary>
    private void SetVisibility(bool visible)
    {
        if (State == CharacterController2D.State.CONVERSATION)
            visible = true;


        if (visible == isVisible)
            return;

        isVisible = visible;

        // Killing the running fade first stops two tweens fighting over the alpha when visibility
        // flips mid-fade.
        fadeInSequence?.Kill();
        fadeInSequence = DOTween.Sequence();

        fadeInSequence.Append(
            PawnAnimator.SpriteRenderer.DOFade(visible ? 1 : 0, 4));
    }
}
