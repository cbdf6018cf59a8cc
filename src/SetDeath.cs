/*
 * Animator behaviour that puts the animated character's controller into the DEAD state when the
 * state is entered.
 */
using UnityEngine;

public class SetDeath : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponent<CharacterController2D>().SwitchCharacterControllerState(CharacterController2D.State.DEAD);
    }
}
