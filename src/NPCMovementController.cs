/*
 * An NPC character controller that works with an optional NPCAnimatorControl to tell whether the
 * NPC is performing an action, has custom transitions, or may turn. Awake runs once, guarded by
 * initDone, so Init can force early setup and a later engine call does nothing. Turning is refused
 * while a non-default idle plays, unless FacePlayerWithIdle has marked a delayed rotation. That
 * coroutine ends sleep or the current action, waits for the animation to finish, faces the given
 * direction, and asks the agent to replan.
 */
using UnityEngine;
using System.Collections;

public class NPCMovementController : CharacterController2D
{
    public NPCAnimatorControl animatorControl { get; set; }

    [Header("Interaction")]
    public bool enableInteractionDuringMovement = true;
    public bool changeSortingOrderDuringConversation = true;
    public bool allowRotationForConversation = true;

    [Space]
    [SerializeField]
    private bool prohibitAnyRotation;

    public AnimationClip DefaultIdle
    {
        get
        {
            // Index 1 of the original clip snapshot; with the rotation control it depends on which
            // way the NPC faces.
            return animatorControl.RelevantAnimations[1];
        }
    }

    bool initDone;
    public bool PerformingAction
    {
        get
        {
            // An action counts as running when the live idle clip differs from the original idle.
            return animatorControl != null && animatorControl.CurrentIdle != DefaultIdle;
        }
    }
    public bool Sleeping
    {
        get
        {
            return Animator.GetBool("IsSleeping");
        }
    }

    public bool HasTransitionIn
    {
        get
        {
            // A clip whose name contains "Default" counts as no custom transition.
            return animatorControl != null && animatorControl.CurrentTransitionIn != null && !animatorControl.CurrentTransitionIn.name.Contains("Default");
        }
    }

    public bool HasTransitionOut
    {
        get
        {
            return animatorControl != null && animatorControl.CurrentTransitionOut != null &&  !animatorControl.CurrentTransitionOut.name.Contains("Default");
        }
    }

    /// <summary>
    /// Set only by FacePlayerWithIdle, to allow Rotate during a non-default idle.
    /// </summary>
    public bool DelayedRotation { get; private set; }

    public void Init()
    {
        Awake();
    }

    protected override void Awake()
    {
        if (initDone)
        {
            return;
        }
        initDone = true;

        base.Awake();
        animatorControl = GetComponent<NPCAnimatorControl>();
        if (animatorControl != null)
        {
            animatorControl.Set(this);
        }
    }

    public override void Rotate()
    {
        // Turning is refused when not allowed, when prohibited outright, or while a custom idle
        // plays, unless a delayed rotation is underway.
        if (!CanRotate || (animatorControl.CurrentIdle != DefaultIdle && !DelayedRotation) || prohibitAnyRotation)
        {
            return;
        }

        base.Rotate();
        // An exact type check, so only NPCAnimatorControlRotation swaps controllers here, not any
        // class derived from it.
        if (animatorControl.GetType() == typeof(NPCAnimatorControlRotation))
        {
            animatorControl.UpdateAnimatorPlaying(Facing());
        }
    }

    public static IEnumerator FacePlayerWithIdle(NPCMovementController npc, string direction)
    {
        npc.DelayedRotation = true;
        NPCAgent agent = npc.GetComponent<NPCAgent>();

        if (npc.Sleeping)
        {
            npc.Animator.SetBool("IsSleeping", false);
        }
        else
        {
            npc.Animator.SetTrigger("EndAction");
        }
        // Waits one frame so the Animator has entered the next state before its length is read.
        yield return null;

        // Example: a 1.0 second state gives a 0.95 second wait before turning.
        yield return new WaitForSeconds(npc.Animator.GetCurrentAnimatorStateInfo(0).length - 0.05f);

        npc.FaceDirection(direction);
        npc.DelayedRotation = false;
        if (agent != null)
        {
            agent.Replan = true;
        }
    }

    public void SetNewIdle(AnimationClip clip)
    {
        animatorControl.UpdateIdle(clip);
    }
    public void SetNewTransitionIn(AnimationClip clip)
    {
        animatorControl.UpdateTransitionIn(clip);
    }
    public void SetNewTransitionOut(AnimationClip clip)
    {
        animatorControl.UpdateTransitionOut(clip);
    }
}
