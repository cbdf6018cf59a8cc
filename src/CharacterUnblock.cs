using UnityEngine;

/// <summary>
/// Unblocks the character afterwards.
/// </summary>
public class CharacterUnblock : StateMachineBehaviour
{
    private CharacterController2D characterController;

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (characterController == null)
        {
            characterController = animator.GetComponent<CharacterController2D>();
        }
        
        PerformPostAnimationUnblock(characterController);
    }

    /// <summary>
    /// Static so other code can run the same unblock steps outside an animation.
    /// </summary>
    public static void PerformPostAnimationUnblock(CharacterController2D characterController)
    {
        // Conversation, dead and timeline-cutscene states are left untouched.
        CharacterController2D.State currentState = characterController.CharacterState;
        // Don't unblock the player when doing his Intros in CutScenes or in conversations, dying
        if (currentState == CharacterController2D.State.CONVERSATION || currentState == CharacterController2D.State.DEAD || OnPlayableDirectorEvents.InTimelineCutscene)
            return;

        //Set default layer when using stations;
        if (characterController.CharacterState == CharacterController2D.State.USING && characterController.GetType() == typeof(PlayerController))
        {
            // This has to run before the switch to NORMAL below, or the USING check would never
            // match.
            PlayerController.Instance.SpriteRenderer.sortingOrder = 100;
        }

        characterController.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);

        // check if an interactable is to be triggered after unblocking
        Interactable.ManualColliderCheck();

        // reactivate the gravity if it is not blocked
        if (!characterController.BlockGravity)
        {
            characterController.ReactivateVerticalGravity(0);
        }
    }
}
