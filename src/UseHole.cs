/*
 * Moves a cave monster through holes between areas. OnEnter takes the current hole as the entrance
 * and, unless it is clogged, chooses the exit: the hole nearest the last sound, or else the
 * initial area. Tick walks to the entrance and then starts UseHoleCoroutine once. The coroutine
 * plays the descent, teleports to the exit, waits while that hole is clogged, then plays the
 * emergence and sets WentThroughHole. OnExit stops the coroutine, may start the return home, and
 * clears shared hole and blindness state.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class UseHole : IState
{
    MonsterCaveAgent _agent;
    bool atEntrance = false;
    CaveHole entrance;
    CaveHole exit;
    Coroutine usingHoleCoroutine;
    bool reachedEntrance = false;

    public UseHole(MonsterCaveAgent agent)
    {
        _agent = agent;
    }
    public void Tick()
    {
        if (!reachedEntrance) {
            reachedEntrance = _agent.NPCController.MoveTowards(entrance.MonsterEntrancePos, 0.1f);
        } else {
            if (usingHoleCoroutine == null) {
                usingHoleCoroutine = _agent.StartCoroutine(UseHoleCoroutine());
            }
            _agent.NPCController.StopMovement();
        }
    }

    public void OnEnter()
    {
        // A pending return home is cancelled so it cannot move the monster during the hole trip.
        if (_agent.returnToInitial != null) {
            _agent.StopCoroutine(_agent.returnToInitial);
            _agent.returnToInitial = null;
        }

        _agent.ReturnToInitialArea = false;
        reachedEntrance = false;
        
        entrance = _agent.CurrentArea;
        
        // A clogged entrance skips the trip: WentThroughHole is set at once, and no exit or roar
        // is set up.
        if (entrance.IsClogged){
            _agent.WentThroughHole = true;
            return;
        } else {
            // The sound hole is dropped when it is the current hole, so the monster does not aim
            // for the hole it is entering.
            if (CaveHole.closestToLastSound == _agent.CurrentArea)
                    CaveHole.closestToLastSound = null;

            exit = CaveHole.closestToLastSound == null ? _agent.InitialArea : CaveHole.closestToLastSound;
        }
        
        RuntimeManager.PlayOneShotAttached(_agent.RoarSFX, _agent.gameObject);
    }
    public void OnExit()
    {
        if (usingHoleCoroutine != null) {
            _agent.StopCoroutine(usingHoleCoroutine);
            usingHoleCoroutine = null;
        }
        if (_agent.CurrentArea != _agent.InitialArea) {
            if (_agent.returnToInitial != null) {
                _agent.StopCoroutine(_agent.returnToInitial);
            }
            _agent.returnToInitial = _agent.StartCoroutine(_agent.ReturnToInitialAreaCoroutine());
        }
        
        // Clears the sound target so a later trip only follows a newer sound.
        CaveHole.closestToLastSound = null;
        exit = null;
        entrance = null;
        _agent.WentThroughHole = false;
        _agent.IsBlind = false;
    }

    IEnumerator UseHoleCoroutine()
    {
        _agent.NPCController.FaceDirection("RIGHT");
        RuntimeManager.PlayOneShotAttached(_agent.GoingInHoleSFX, _agent.gameObject);
        _agent.NPCController.Animator.Play("WALK_BACK");
        // IsBlind stays true until OnExit clears it.
        _agent.IsBlind = true;
        yield return null;
        // Waits one frame for WALK_BACK's length, then teleports 0.05 s before that animation
        // ends.
        yield return new WaitForSeconds(_agent.NPCController.Animator.GetCurrentAnimatorStateInfo(0).length - 0.05f);

        _agent.transform.position = exit.MonsterEntrancePos.transform.position;
        _agent.CurrentArea = exit;
        
        int previousOrder = _agent.NPCController.ObjectSprite.sortingOrder;
        if (exit.IsClogged)
        {
            // Drawn one order below the clogged hole's sprite, so the monster appears behind it.
            _agent.NPCController.ObjectSprite.sortingOrder = exit.SpriteRenderer.sortingOrder - 1;
            _agent.NPCController.Animator.Play("DEATH");
            // While stuck, the monster swaps between the entrance and a freshly chosen exit every
            // 7.5 s, and leaves the loop once it sits in an unclogged hole.
            float elapsedTimeSinceLastSwitch = 7.5f;
            while(_agent.CurrentArea.IsClogged) {
                yield return null;
                if (elapsedTimeSinceLastSwitch > 0.0f)
                {
                    elapsedTimeSinceLastSwitch -= Time.deltaTime;
                }
                else
                {
                    elapsedTimeSinceLastSwitch = 7.5f;
                    exit = CaveHole.closestToLastSound == null ? _agent.InitialArea : CaveHole.closestToLastSound;
                    CaveHole newEntrance = _agent.CurrentArea == entrance ? exit : entrance;
                    _agent.transform.position = newEntrance.MonsterEntrancePos.transform.position;
                    _agent.CurrentArea = newEntrance;
                }
            }

            
        }
        _agent.NPCController.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        // Restores the sort order saved before the clogged branch changed it.
        _agent.NPCController.ObjectSprite.sortingOrder = previousOrder;
        RuntimeManager.PlayOneShotAttached(_agent.GoingOutOfHoleSFX, _agent.gameObject);
        _agent.NPCController.Animator.Play("WALK_FRONT");  

        yield return null; //Wait a frame ot make sure animator state info is accurate
        yield return new WaitForSeconds(_agent.NPCController.Animator.GetCurrentAnimatorStateInfo(0).length);
        // Set only after the emergence animation has played, marking the trip as done.
        _agent.WentThroughHole = true;
    }
}
