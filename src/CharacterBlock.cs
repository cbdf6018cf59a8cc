using UnityEngine;

/// <summary>
/// Blocks the character for this state.
/// </summary>
public class CharacterBlock : StateMachineBehaviour
{
    // Blocks the entirety of the controller
    [SerializeField] private CharacterController2D.State state = CharacterController2D.State.BLOCKED;

    private CharacterController2D characterController;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Cached per behaviour instance after the first lookup.
        if (characterController == null)
        {
            characterController = animator.GetComponent<CharacterController2D>();
        }
        
        // Don't block the player sitting in a conversation
        if (characterController.CharacterState == CharacterController2D.State.CONVERSATION || characterController.CharacterState == CharacterController2D.State.DEAD)
        {
            return;
        }

        // Defaults to BLOCKED, and can be set per state in the Animator.
        characterController.SwitchCharacterControllerState(state);
    }
}
