/*
 * Shows one disk of a symbol lock as three images: the middle one is the current sign, with the
 * previous sign above and the next one below. ChangeDisk returns a DOTween sequence that slides
 * the middle image and the incoming neighbour. When it completes, it removes itself from LockUI's
 * list, refreshes the sprites from the new indices and snaps the images back. SetDisk must run
 * first, because it records the resting positions that the snap-back uses.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LockRotatingDisk : MonoBehaviour
{
    [SerializeField] private Image topElement, midElement, bottomElement;
    private int correctSolution;
    private int currentIndex = 0, topIndex, bottomIndex;
    private Vector3 topPos, bottomPos;
    public Sprite CurrentSign => midElement.sprite;

    public void SetDisk()
    {
        // Resting positions are recorded only while still zero, which in practice means the first
        // call; the discards only let each assignment sit inside a ternary.
        _ = topPos == Vector3.zero ? topPos = topElement.transform.localPosition : topPos;
        _ = bottomPos == Vector3.zero ? bottomPos = bottomElement.transform.localPosition : bottomPos;
        SetIndexes(0);
        topElement.sprite = UIManager.Instance.LockUI.Signs[topIndex];
        midElement.sprite = UIManager.Instance.LockUI.Signs[currentIndex];
        bottomElement.sprite = UIManager.Instance.LockUI.Signs[bottomIndex];
    }

    private void SetIndexes(int direction)
    {
        // A direction of 0 resets to the first sign; any other direction steps and wraps. With 5
        // signs, stepping +1 from index 4 gives current 0, top 4 and bottom 1.
        if (direction == 0)
        {
            currentIndex = 0;
        }

        int max = UIManager.Instance.LockUI.Signs.Length;
        currentIndex += direction;
        if (currentIndex >= max)
        {
            currentIndex = 0;
        }

        if (currentIndex < 0)
        {
            currentIndex = max - 1;
        }

        topIndex = currentIndex - 1;
        bottomIndex = currentIndex + 1;

        if (bottomIndex >= max)
        {
            bottomIndex = 0;
        }

        if (topIndex < 0)
        {
            topIndex = max - 1;
        }
    }

    public Sequence ChangeDisk(int direction)
    {
        SetIndexes(direction);

        Sequence slideAnimation = DG.Tweening.DOTween.Sequence();
        // On a negative step the top image slides to the centre while the middle one drops to the
        // bottom image's height; a positive step mirrors this.
        Transform zeroOutTransform = direction < 0 ? topElement.transform : bottomElement.transform;
        float backToPosition = direction < 0 ? bottomElement.transform.localPosition.y : topElement.transform.localPosition.y;
        slideAnimation
            .Insert(0, midElement.transform.DOLocalMoveY(backToPosition,
                UIManager.Instance.LockUI.DiskRotationSpeed))
            .Insert(0, zeroOutTransform.DOLocalMoveY(0, UIManager.Instance.LockUI.DiskRotationSpeed))
            .OnComplete(() =>
            {
                UIManager.Instance.LockUI.rotationSequences.Remove(slideAnimation);
                UpdateImages();
                ResetPlacement();
            });
        return slideAnimation;
    }

    private void UpdateImages()
    {
        topElement.sprite = UIManager.Instance.LockUI.Signs[topIndex];
        midElement.sprite = UIManager.Instance.LockUI.Signs[currentIndex];
        bottomElement.sprite = UIManager.Instance.LockUI.Signs[bottomIndex];
    }

    private void ResetPlacement()
    {
        topElement.transform.localPosition = topPos;
        midElement.transform.localPosition = Vector3.zero;
        bottomElement.transform.localPosition = bottomPos;
    }
}
