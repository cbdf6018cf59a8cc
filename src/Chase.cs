/*
 * Runs a cave monster's chase of the player and the catch that follows it. Tick steers the monster
 * toward the player until MoveTowards reports arrival, then starts AttackCoroutine. That coroutine
 * freezes both characters, plays the hit and pass-out, fades to black, moves the player to the
 * cave room's entrance door, spends energy and gives control back. OnEnter and OnExit reset flags
 * shared with the agent and FieldOfView.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class Chase : IState
{
    MonsterCaveAgent _agent;

    /// <summary>
    /// Holds MoveTowards' result; OnEnter clears it so each chase begins with the approach.
    /// </summary>
    bool reachedPlayer = false;

    public Chase(MonsterCaveAgent agent)
    {
        _agent = agent;
    }
    public void Tick()
    {
        if (!reachedPlayer) {
            reachedPlayer = _agent.NPCController.MoveTowards(PlayerController.Instance.gameObject, 1f, -1f);
        } else {
            // The coroutine blocks the monster at once, and the state machine only ticks a NORMAL
            // character, so this starts one AttackCoroutine per catch.
            _agent.StartCoroutine(AttackCoroutine());
        }
    }

    public void OnEnter()
    {
        reachedPlayer = false;
        _agent.DetectedPlayer = false;
    }

    public void OnExit()
    {
        _agent.AttackedPlayer = false;
        _agent.state = AIAgent.AgentState.PASSIVE;
        FieldOfView.CaughtPlayer = false;
        // The monster only heads home when its current area isn't clogged and it is away from its
        // initial area; any running return coroutine is stopped first so the new one replaces it.
        if (!_agent.CurrentArea.IsClogged && _agent.CurrentArea != _agent.InitialArea) {
            if (_agent.returnToInitial != null) {
                _agent.StopCoroutine(_agent.returnToInitial);
            }
            _agent.returnToInitial = _agent.StartCoroutine(_agent.ReturnToInitialAreaCoroutine());
        }
    }

    IEnumerator AttackCoroutine()
    {
        bool wasUsing = PlayerController.Instance.CharacterState == CharacterController2D.State.USING;
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.DEAD);
        UIManager.Instance.ToggleOnScreenUI(false);
        // Cancels what the player was using or dragging, through the last interacted target's
        // IUsable, before the catch plays out.
        if (wasUsing || PlayerController.Instance.Dragging != null) {
            PlayerController.Instance.lastTargetInteracted.GetComponent<IUsable>().OnCancel();
        }
        
        if (PlayerController.Instance.Animator.GetCurrentAnimatorStateInfo(0).IsName("SLIDE/LEAP"))
        {
            PlayerController.Instance.Animator.SetTrigger("StealthCaught");
        }
        PlayerController.Instance.StopMovement();
        PlayerController.Instance.Slide(0);

        RuntimeManager.PlayOneShotAttached(_agent.AttackSFX, _agent.gameObject);
        _agent.NPCController.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
        _agent.NPCController.StopMovement();
        _agent.NPCController.Animator.Play("HIT");

        // Waits one frame so the animator reports HIT's length instead of the previous state's; a
        // 1.2 s HIT gives PassOut at 0.6 s and IDLE at 1.2 s.
        yield return null;
        float animationTime = _agent.NPCController.Animator.GetCurrentAnimatorStateInfo(0).length;

        yield return new WaitForSeconds(animationTime/2f);
        PlayerController.Instance.Animator.SetTrigger("PassOut");

        yield return new WaitForSeconds(animationTime/2f);
        _agent.NPCController.Animator.Play("IDLE");

        CameraManager.Instance.FadeBlack(true, 2.5f);
        yield return new WaitForSeconds(3f);
        // Moves the player to the entrance door's x and y while the screen is black, keeping the
        // player's own z.
        PlayerController.Instance.transform.position = new Vector3(_agent.CaveRoom.entranceDoor.Position.transform.position.x, _agent.CaveRoom.entranceDoor.Position.transform.position.y, PlayerController.Instance.transform.position.z); 
        yield return new WaitForSeconds(0.25f);
        CameraManager.Instance.FadeBlack(false, 0.5f);
        PlayerController.Instance.Animator.Play("WALK_FRONT_OUT");

        GameManager.Instance.PlayerStats.SpendEnergy(10);
        yield return null;
        yield return new WaitForSeconds(PlayerController.Instance.Animator.GetCurrentAnimatorStateInfo(0).length);
        UIManager.Instance.ToggleOnScreenUI(true);
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        // Set only at the very end, after both characters are back in NORMAL.
        _agent.AttackedPlayer = true;
        _agent.NPCController.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
    }
}
