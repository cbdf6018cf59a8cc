/*
 * Moves a climbing character to its end position around a climb animation, on state entry or on
 * exit as TeleportOnEnter chooses. It can also unblock the character a few frames after the state
 * exits.
 */
using System.Collections;
using UnityEngine;

public class TeleportClimbingCharacter : StateMachineBehaviour
{
    public CharacterController2D characterController;
    public int framesToWait = 1;
    public bool TeleportOnEnter;
    public bool handleCharacterUnblock;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!TeleportOnEnter)
            return;

        if (characterController == null)
        {
            characterController = animator.GetComponent<CharacterController2D>();
        }

        // When nothing is being climbed, the character is nudged 0.5 up and 0.2 sideways; a
        // Facing() of 0 moves it toward negative x.
        if (characterController.CurrentlyClimbing == null)
        {
            float offset = (characterController.Facing() == 0) ? -0.2f : 0.2f;
            Vector3 targetPos = new Vector3(characterController.transform.position.x + offset, characterController.transform.position.y + 0.5f, characterController.transform.position.z);
            characterController.transform.position = targetPos;
            return;
        }

        // Otherwise the climbed object places the character according to GoingUp, and Using_Ladder
        // is reset to 0.
        characterController.CurrentlyClimbing.TeleportToPos(characterController.GoingUp, characterController);
        animator.SetInteger("Using_Ladder", 0);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (characterController == null)
        {
            characterController = animator.GetComponent<CharacterController2D>();
        }

        // Started before the TeleportOnEnter check so the unblock happens in both modes; the
        // coroutine runs on the controller.
        if (handleCharacterUnblock)
            characterController.StartCoroutine(UnblockAfterDelay());

        // Entry has already moved the character, so exit must not move it again.
        if (TeleportOnEnter)
            return;

        if (characterController.CurrentlyClimbing == null)
        {
            float offset = (characterController.Facing() == 0) ? -0.2f : 0.2f;
            Vector3 targetPos = new Vector3(characterController.transform.position.x + offset, characterController.transform.position.y + 0.5f, characterController.transform.position.z);
            characterController.transform.position = targetPos;
            return;
        }

        characterController.CurrentlyClimbing.TeleportToPos(characterController.GoingUp, characterController);
    }

    IEnumerator UnblockAfterDelay()
    {
        // Loops framesToWait + 1 times, so the default of 1 waits for two end-of-frame points
        // before unblocking.
        for (int x = 0; x <= framesToWait; x++)
            yield return new WaitForEndOfFrame();

        CharacterUnblock.PerformPostAnimationUnblock(characterController);
    }
}
