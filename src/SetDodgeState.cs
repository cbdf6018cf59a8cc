/*
 * Animator behaviour that puts the character into DODGING and stops its movement when the state
 * starts, then returns it to NORMAL when the state ends.
 */
using UnityEngine;

public class SetDodgeState : StateMachineBehaviour
{
    private CharacterController2D characterController;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Cached on first entry; OnStateExit relies on this having already run.
        if (characterController == null)
        {
            characterController = animator.GetComponent<CharacterController2D>();
        }

        characterController.SwitchCharacterControllerState(CharacterController2D.State.DODGING);
        characterController.StopMovement();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // If the character is jumping, or something else has set one of these states during the
        // dodge, that state is left in place rather than being overwritten with NORMAL.
        if (characterController.IsJumping ||
            characterController.CharacterState == CharacterController2D.State.BLOCKED ||
            characterController.CharacterState == CharacterController2D.State.CONVERSATION ||
            characterController.CharacterState == CharacterController2D.State.DEAD)
            return;

        characterController.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
    }
}
