/*
 * Moves the player between two linked stair points, either when used or automatically when the
 * player walks into the trigger in the normal state. The coroutine sets this stair's two clips as
 * the back walk-in and walk-out overrides. It drives the Enter animator integer through 1, 2 and
 * 0, and can walk the player along walkOutDirection before and after teleporting to the linked
 * stair's Position.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;

public class StairEntrance : AIUsable, IUsable
{
    [Header("Stair")]
    [SerializeField] private AnimationClip[] animations;
    [SerializeField] private StairEntrance linkedStair;

    [Space]
    [SerializeField] private int walkOutDirection;

    #region INTERACTABLE IMPLEMENTATION
    public bool IsInteractable()
    {
        return true;
    }

    #endregion

    public void OnInteract()
    {
        if (UsedBy != null) return;

        PlayerController.Instance.StartCoroutine(this.GoThroughStairsCoroutine(false));
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (UsedBy != null) return;

        // Only fires while the player is in NORMAL state. The coroutine switches to USING at once,
        // so it does not retrigger.
        if (col.CompareTag("Player") && PlayerController.Instance.CharacterState == CharacterController2D.State.NORMAL)
        {
            // Entering by trigger skips the walk-in step, since the player has already walked in.
            PlayerController.Instance.StartCoroutine(this.GoThroughStairsCoroutine(true));
        }
    }

    private IEnumerator GoThroughStairsCoroutine(bool skipFirstAnimation)
    {
        PlayerController player = PlayerController.Instance;
        player.SwitchCharacterControllerState(CharacterController2D.State.USING);
        player.OverrideAnimator["Walk_Back_In"] = this.animations[0];
        player.OverrideAnimator["Walk_Back_Out"] = this.animations[1];

        if (!skipFirstAnimation)
        {
            player.Animator.SetInteger("Enter", 1);

            if (this.walkOutDirection != 0)
            {
                player.SetInputVelocity(player.WalkSpeed * -this.walkOutDirection);
                player.FaceDirection(this.walkOutDirection < 0 ? "LEFT" : "RIGHT");
                // With walkOutDirection -1, the player moves at +WalkSpeed until its x reaches
                // Position's x.
                yield return new WaitUntil(() => this.walkOutDirection < 0 ? player.transform.position.x >= this.Position.transform.position.x : player.transform.position.x <= this.Position.transform.position.x);
                player.SetInputVelocity(0);
            }
            else
            {
                player.transform.position = this.Position.transform.position;
                yield return new WaitForSeconds(this.animations[0].length);
            }
        }

        // The player teleports to the linked stair. Facing follows this stair's direction, while
        // exit velocity follows the linked stair's.
        player.transform.position = this.linkedStair.Position.transform.position;
        player.Animator.SetInteger("Enter", 2);
        player.FaceDirection(this.walkOutDirection < 0 ? "LEFT" : "RIGHT");

        if (this.linkedStair.walkOutDirection != 0)
        {
            player.SetInputVelocity(player.WalkSpeed * this.linkedStair.walkOutDirection);
        }

        yield return new WaitForSeconds(this.animations[1].length);

        if (this.linkedStair.walkOutDirection != 0)
        {
            player.SetInputVelocity(0);
        }

        player.Animator.SetInteger("Enter", 0);
        player.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
    }

    public void OnConfirm(ItemObject withItem = null)
    {
    }

    public void OnCancel()
    {
    }
}
