/*
 * Opens a door sprite's animation when the player stands in its trigger on the door's sorting
 * layer. Init fills in any missing sprite renderer, animator and override controller references
 * and records the sorting layer. The enter and exit handlers set the animator's playerInRange flag
 * and play the creak sound. Both then pass the collision on to the base class.
 */
using UnityEngine;

public class Door : DoorwayPoint
{
    public override void Init()
    {
        base.Init();

        if (SpriteRenderer == null)
        {
            // When no renderer was assigned, a child named Door Sprite with a SpriteRenderer is
            // required.
            SpriteRenderer = transform.Find("Door Sprite").GetComponent<SpriteRenderer>();
        }
        if(doorAnimator == null)
        {
            doorAnimator = SpriteRenderer.GetComponent<Animator>();
        }
        if(doorAnimator != null && runtimeDoorAnim == null)
        {
            // The cast gives null when the controller is not an AnimatorOverrideController, so
            // runtimeDoorAnim can stay null.
            runtimeDoorAnim = doorAnimator.runtimeAnimatorController as AnimatorOverrideController;
        }
        doorLayer = SpriteRenderer.sortingLayerName;
    }

    protected override void OnTriggerEnter2D(Collider2D collision)
    {
        // A player drawn on a different sorting layer from the door does not animate it.
        if (collision.tag == "Player" &&
            PlayerController.Instance.ObjectSprite.sortingLayerName == SpriteRenderer.sortingLayerName)
        {
            // Doors only require one interactable
            if (interactable != null && interactable.isActiveAndEnabled && IsInteractable() && entryType == EntryType.DOOR)
            {
                if (doorAnimator != null)
                {
                    // A linked lock of any type other than NONE keeps the door shut and silent.
                    if(LinkedLock == null || LinkedLock.LockType == LockType.NONE)
                    {
                        PlayCreakSFX(true);
                        doorAnimator.SetBool("playerInRange", true);
                    }
                }
            }
        }
        // The base handler runs for every collision, whether or not the door animated.
        base.OnTriggerEnter2D(collision);
    }

    protected override void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag == "Player" &&
            PlayerController.Instance.ObjectSprite.sortingLayerName == SpriteRenderer.sortingLayerName)
        {
            // Doors only require one interactable

            if (interactable != null && interactable.isActiveAndEnabled && entryType == EntryType.DOOR)
            {
                if (doorAnimator != null)
                {
                    // Exit skips the IsInteractable check that entry makes, so the door can close
                    // even if it stopped being interactable while the player was inside.
                    if (LinkedLock == null || LinkedLock.LockType == LockType.NONE)
                    {
                        PlayCreakSFX(false);
                        doorAnimator.SetBool("playerInRange", false);
                    }
                }
            }
        }
        base.OnTriggerExit2D(collision);
    }
}
