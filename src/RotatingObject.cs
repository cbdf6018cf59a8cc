using DG.Tweening;
using UnityEngine;

/// <summary>
/// For objects that should perform a rotation in the Z-axis (180°) on interaction
/// </summary>
public class RotatingObject : AIUsable, IUsable
{
    //Events on rotating, user for example to set off a sound on rotating
    public delegate void ObjectRotated();
    /// <summary>
    /// Static, so listeners hear every rotating object finish.
    /// </summary>
    public static event ObjectRotated OnFinishedRotation;
    private Interactable interactable;
    private SpriteRenderer sprite;

    /// <summary>
    /// Does not call the base OnEnable.
    /// </summary>
    protected override void OnEnable()
    {
        interactable = GetComponentInChildren<Interactable>();
        sprite = GetComponentInChildren<SpriteRenderer>();
    }

    /// <summary>
    /// Interactable: Initiates rotation and removes interaction button from the object during that rotation to avoid missconceptions of what the object does.
    /// </summary>
    public void OnInteract()
    {
        // Hidden for the 2 second tween and shown again when it completes, so a rotation cannot be
        // started twice.
        interactable.gameObject.SetActive(false);
        Rotate();
    }

    /// <summary>
    /// Interactable: Checks whether this object is interactable at the moment
    /// </summary>
    /// <returns> Always true </returns>
    public bool IsInteractable()
    {
        return true;
    }

    private void Rotate()
    {
        // Any z above zero goes back to 0, otherwise it turns to 180, so the object flips between
        // two states.
        float destination = sprite.transform.eulerAngles.z > 0 ? 0 : 180; //rotate from 0 to 180 or 180 to 0 (more realistic than rotating from 180 to 360 if it's off by one tick)

        Sequence s = DOTween.Sequence();
        // The 2 second duration must match how long the interactable is hidden.
        s.Append(sprite.transform.DORotate(new Vector3(0, 0, destination), 2));
        s.OnComplete(() =>
        {
            interactable.gameObject.SetActive(true); 
            OnFinishedRotation?.Invoke(); // Notify listeners that the rotation has finished.
        });
    }

    public void OnConfirm(ItemObject withItem = null)
    {
    }
    public void OnCancel()
    {
    }
}
