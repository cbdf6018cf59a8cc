/*
 * State in which an NPC carries out an action at its current target. OnEnter claims the target's
 * AIUsable, positions and turns the NPC, applies the scheduled activity's animations and works out
 * how long to stay. Tick counts time, clears the target once that time is up or asks for a replan
 * if the target changed, and drives randomly repeated animations. OnExit undoes what OnEnter set:
 * sorting order, interactable visibility, usable ownership, rotation lock and gravity. The fields
 * carry this state from OnEnter to OnExit.
 */
using UnityEngine;
using DG.Tweening;

internal class PerformAction : IState
    {
        private readonly NPCMovementController _npc;
        private readonly NPCAgent _agent;
        /// <summary>
        /// Grows by Time.fixedDeltaTime on each Tick, so it tracks real seconds only while Tick
        /// runs once per fixed step.
        /// </summary>
        private float timeElapsedSinceOnEnter;
        /// <summary>
        /// Seconds after entry at which the target is cleared. 0 means no deadline, which is the
        /// value left by the WAITAT path.
        /// </summary>
        private float timeBeforeNextAction;
        /// <summary>
        /// timeUntilStopLoop is the length of one repeat; timeForNextLoop is compared against
        /// timeElapsedSinceOnEnter to start the next one.
        /// </summary>
        private float timeUntilStopLoop, timeSinceStartedLoop, timeForNextLoop;
        private GameObject targetOnEnter;
        private AIUsable usableOnEnter;
        private bool originalChangeSortingOrderDuringConversation;
        private bool previousInteractableState;
        /// <summary>
        /// Set only by the first blocking check in OnEnter; the later check in OnEnter hides the
        /// interactable without setting it.
        /// </summary>
        private bool interactableBlocked;
        private ScheduleActivity currentActivity;
        private bool playingAnimation;
        private Vector3 positionOnEnter;

        private PolygonCollider2D outsideBoundaries;
        private Vector2[] outsidePath;

        public PerformAction(NPCMovementController npc, NPCAgent agent)
        {
            _npc = npc;
            _agent = agent;
            // Read once at construction so that OnExit can restore it after OnEnter turns it off.
            originalChangeSortingOrderDuringConversation = _npc.changeSortingOrderDuringConversation;
        }

        public void Tick()
        {
            timeElapsedSinceOnEnter += Time.fixedDeltaTime;

            // A reached deadline ends the action by clearing the target. Otherwise, a target that
            // differs from the one at entry makes the agent replan.
            if (timeBeforeNextAction != 0f && timeElapsedSinceOnEnter >= timeBeforeNextAction) _agent.ClearTarget();
            else if (_agent.Target != targetOnEnter) _agent.Replan = true;

            if (currentActivity?.randomRepeat == true) CheckActionToPlay();
        }

        public void OnEnter()
        {
            // Talking to the player skips the whole action: OnUse goes to the agent's components,
            // the agent turns passive and the target is dropped.
            if (_agent.state == AIAgent.AgentState.TALKTOPLAYER && _agent.Target == PlayerController.Instance.gameObject)
            {
                _agent.BroadcastMessage("OnUse", _agent.transform, SendMessageOptions.DontRequireReceiver);
                _agent.state = AIAgent.AgentState.PASSIVE;
                usableOnEnter = null;
                _agent.ClearTarget();

                return;
            }

            targetOnEnter = _agent.Target;
            playingAnimation = false;

            // The usable may sit on the target itself or on one of its parents.
            usableOnEnter = _agent.Target.GetComponent<AIUsable>() ?? _agent.Target.GetComponentInParent<AIUsable>();
            if (usableOnEnter != null)
            {
                // LEAVE usables are never claimed through UsedBy.
                if (usableOnEnter.Type != AIUsable.UsableType.LEAVE) usableOnEnter.UsedBy = _agent.NPCController;

                if (usableOnEnter.shouldForceRotation)
                {
                    // Snaps only x onto the usable's position and faces left (180°) or right.
                    // Rotation stays locked until OnExit.
                    _agent.transform.position = new Vector3(usableOnEnter.Position.transform.position.x, _agent.transform.position.y, _agent.transform.position.z);
                    _agent.transform.eulerAngles = usableOnEnter.lookLeft ? new Vector3(0f, 180f, 0f) : Vector3.zero;
                    _agent.NPCController.animatorControl.UpdateAnimatorPlaying(_agent.NPCController.Facing());
                    _npc.CanRotate = false;
                }

                if (usableOnEnter.forceExactPosition)
                {
                    // The start position is kept so OnExit can tween back to it. Gravity is turned
                    // off so it does not work against the move, which lasts as long as the
                    // transition-in clip, or 0.5 s without one.
                    positionOnEnter = _npc.transform.position;

                    _npc.DisableVerticalGravity();
                    _npc.BlockGravity = true;

                    _npc.transform.DOMove(usableOnEnter.Position.transform.position, _npc.HasTransitionIn ? _npc.animatorControl.CurrentTransitionIn.length : 0.5f);
                }

                if (usableOnEnter.SpriteRenderer != null)
                {
                    // Draws the NPC one order above the usable and stops conversations from
                    // changing that order.
                    _npc.ObjectSprite.sortingOrder = usableOnEnter.SpriteRenderer.sortingOrder + 1;
                    _npc.changeSortingOrderDuringConversation = false;
                }

                if (usableOnEnter.Type == AIUsable.UsableType.BED) _agent.IsSleeping = true;
            }

            timeBeforeNextAction = timeElapsedSinceOnEnter = 0f;
            // The property pattern rejects both a null and an empty schedule before it is indexed.
            if (_agent.schedule is { Length: > 0 } && _agent.schedule[_agent.CurrentDayIndex].dailyActivities[_agent.CurrentActivityIndex].blockInteractionDuringAction && _agent.Interactable != null)
            {
                previousInteractableState = _agent.Interactable.gameObject.activeInHierarchy;
                _agent.Interactable.gameObject.SetActive(false);
                interactableBlocked = true;
            }

            if (_agent.state != AIAgent.AgentState.WAITAT) // don't do this for the forest man
            {
                if (_agent.schedule.Length != 0)
                {
                    currentActivity = _agent.schedule[_agent.CurrentDayIndex].dailyActivities[_agent.CurrentActivityIndex];

                    if (currentActivity.idleReplace != null)
                    {
                        if (currentActivity.randomRepeat)
                        {
                            // Example: transitionIn of 1 s, idleReplace of 2 s and idleLoopToPlay
                            // of 3 give 7 s per repeat. The first repeat starts after a random
                            // delay from timeRangeInBetweenRepeats.
                            timeUntilStopLoop = currentActivity.transitionIn.length + (currentActivity.idleReplace.length * currentActivity.idleLoopToPlay);
                            timeSinceStartedLoop = 0f;
                            timeForNextLoop = Random.Range(currentActivity.timeRangeInBetweenRepeats[0], currentActivity.timeRangeInBetweenRepeats[1]);
                        }
                        else
                        {
                            // A non-repeating activity swaps its animations in right away and
                            // keeps them for the whole action.
                            _npc.SetNewIdle(currentActivity.idleReplace);
                            _npc.SetNewTransitionIn(currentActivity.transitionIn);
                            _npc.SetNewTransitionOut(currentActivity.transitionOut);
                        }
                    }

                    if (!interactableBlocked && currentActivity.blockInteractionDuringAction && _agent.Interactable != null)
                    {
                        previousInteractableState = _agent.Interactable.gameObject.activeInHierarchy;
                        _agent.Interactable.gameObject.SetActive(false);
                    }
                }

                // Without a usable or activity idle, or without a schedule, the NPC just loiters
                // for a random time; otherwise it stays until the activity's end hour.
                if ((usableOnEnter == null && _npc.OverrideAnimator["Idle"] == _npc.DefaultIdle) || _agent.schedule.Length == 0)
                {
                    timeBeforeNextAction = Random.Range(_agent.WaitingTimeRange[0], _agent.WaitingTimeRange[1]);
                }
                else
                {
                    var timeOfAction = _agent.schedule[_agent.CurrentDayIndex].dailyActivities[_agent.CurrentActivityIndex].endHour;
                    // The activity's endHour times 60 is compared with the current time of day in
                    // seconds: 36000 against 30000 means 6000 s of waiting.
                    timeBeforeNextAction = (timeOfAction * 60) - TimeManager.Instance.TimeOfDayInSeconds;

                    // A negative result means the end point has already passed today, so the wait
                    // runs on into the next day. With 86400 seconds in a day, -2000 becomes 84400.
                    if (timeBeforeNextAction < 0f) timeBeforeNextAction = TimeManager.Instance.SecondsInDay - Mathf.Abs(timeBeforeNextAction);
                }
            }

            // The transition-in trigger starts the action; with no transition, a sleeping activity
            // sets the sleep flag instead.
            if (_npc.HasTransitionIn) _npc.Animator.SetTrigger("StartAction");
            else if (currentActivity?.sleep == true) _npc.Animator.SetBool("IsSleeping", true);
        }

        public void OnExit()
        {
            if (_npc.HasTransitionOut || _npc.Sleeping)
            {
                if (_npc.HasTransitionOut) _npc.Animator.SetTrigger("EndAction");
                else _npc.Animator.SetBool("IsSleeping", false);

                // Updating the animator by zero time applies the trigger or bool at once, before
                // the sorting and position changes below.
                _npc.Animator.Update(0f);
            }

            _agent.Replan = false;
            _npc.ObjectSprite.sortingOrder = _npc.DefaultSortingOrder;
            _npc.changeSortingOrderDuringConversation = originalChangeSortingOrderDuringConversation;
            // Only restores when OnEnter disabled it.
            if (interactableBlocked && _agent.Interactable != null) _agent.Interactable.gameObject.SetActive(previousInteractableState);
            interactableBlocked = false;
            currentActivity = null;

            // Everything after this undoes changes that apply only when a usable was claimed.
            if (usableOnEnter == null) return;
            // Frees the usable only if this NPC still holds it.
            if (usableOnEnter.UsedBy == _agent.NPCController) usableOnEnter.UsedBy = null;
            if (usableOnEnter.shouldForceRotation) _npc.CanRotate = true;
            if (usableOnEnter.Type == AIUsable.UsableType.BED) _agent.IsSleeping = false;

            if (usableOnEnter.forceExactPosition)
            {
                _npc.BlockGravity = false;
                // Tweens back to the position saved on entry, over the transition-out length or
                // 0.5 s.
                _npc.transform.DOMove(positionOnEnter, _npc.HasTransitionOut ? _npc.animatorControl.CurrentTransitionOut.length : 0.5f);
            }
        }

        /// <summary>
        /// Alternates between waiting and playing. While playing, it ends the action after
        /// timeUntilStopLoop and sets the next start at the current elapsed time plus a random gap.
        /// With a gap range of [5, 10] and an end at 20 s, the next start falls between 25 s and 30
        /// s.
        /// </summary>
        private void CheckActionToPlay()
        {
            if (currentActivity.faceDirection) _npc.FaceDirection(currentActivity.directionToFace);

            if (playingAnimation)
            {
                timeSinceStartedLoop += Time.fixedDeltaTime;

                if (timeSinceStartedLoop >= timeUntilStopLoop)
                {
                    playingAnimation = false;
                    _npc.Animator.SetTrigger("EndAction");

                    timeForNextLoop = timeElapsedSinceOnEnter + Random.Range(currentActivity.timeRangeInBetweenRepeats[0], currentActivity.timeRangeInBetweenRepeats[1]);
                }
            }
            else if (timeElapsedSinceOnEnter >= timeForNextLoop)
            {
                // The animations are swapped in before the trigger fires, so the transition plays
                // the activity's clips.
                _npc.SetNewTransitionIn(currentActivity.transitionIn);
                _npc.SetNewIdle(currentActivity.idleReplace);
                _npc.SetNewTransitionOut(currentActivity.transitionOut);
                _npc.Animator.SetTrigger("StartAction");

                playingAnimation = true;
                timeSinceStartedLoop = 0f;
            }
        }
    }
