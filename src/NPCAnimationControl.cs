/*
 * Controls the three clips an NPC's AnimatorOverrideController plays: transition in, idle and
 * transition out. Set is called from NPCMovementController.Awake. It captures the Animator's
 * runtime controller as the override controller, records the sprite's sorting order and snapshots
 * the original clips. The Update methods swap clips in the controller itself, and ResetAnimations,
 * run on destroy, writes the snapshot back. The rotation subclass adds a second override
 * controller for facing left, swaps the active controller whenever facing changes, and writes
 * every clip change into both controllers.
 */
using UnityEngine;

[RequireComponent(typeof(NPCMovementController))]
public class NPCAnimatorControl : MonoBehaviour
{
    /// <summary>
    /// Whatever is assigned in the inspector is replaced by the snapshot that SetDefaultAnimations
    /// takes.
    /// </summary>
    [SerializeField]
    protected AnimationClip[] defaultAnimationClips;
    //0 = transition in, 1 = idle, 2 = transition out

    protected NPCMovementController npc { get; set; }
    /// <summary>
    /// Requires the Animator's runtime controller to be an AnimatorOverrideController; otherwise
    /// the "as" cast leaves this null and every clip lookup fails.
    /// </summary>
    protected AnimatorOverrideController defaultAnimator { get; set; }

    /// <summary>
    /// Returns the original clips snapshotted at Set, not the live ones; NPCMovementController
    /// treats index 1 as the default idle.
    /// </summary>
    public virtual AnimationClip[] RelevantAnimations
    {
        get
        {
            return defaultAnimationClips;
        }
    }

    /// <summary>
    /// Reads the live override, so it reflects any clip passed to UpdateIdle.
    /// </summary>
    public virtual AnimationClip CurrentIdle
    {
        get
        {
            return defaultAnimator["Idle"];
        }
    }
    public virtual AnimationClip CurrentTransitionIn
    {
        get
        {
            return defaultAnimator["Default_Transition_In"];
        }
    }
    public virtual AnimationClip CurrentTransitionOut
    {
        get
        {
            return defaultAnimator["Default_Transition_Out"];
        }
    }

    public void Set(NPCMovementController npc)
    {
        this.npc = npc;
        // Must be assigned before SetDefaultAnimations, which reads clips from it.
        defaultAnimator = this.npc.Animator.runtimeAnimatorController as AnimatorOverrideController;
        npc.DefaultSortingOrder = npc.SpriteRenderer.sortingOrder;
        SetDefaultAnimations();
    }

    private void OnDestroy()
    {
        ResetAnimations();
    }

    /// <summary>
    /// Does nothing here; only the rotation subclass swaps controllers by facing.
    /// </summary>
    public virtual void UpdateAnimatorPlaying(CharacterController2D.DirectionFacing d)
    {

    }
    public void UpdateAnimatorPlaying(string d)
    {
        // Case-insensitive: "Left" maps to LEFT, and any other string, such as "up", maps to
        // RIGHT.
        UpdateAnimatorPlaying(d.ToLower() == "left" ? CharacterController2D.DirectionFacing.LEFT : CharacterController2D.DirectionFacing.RIGHT);
    }

    protected virtual void SetDefaultAnimations()
    {
        // A fresh array each call, so a re-snapshot does not alter arrays handed out earlier by
        // RelevantAnimations.
        defaultAnimationClips = new AnimationClip[3];
        defaultAnimationClips[0] = defaultAnimator["Default_Transition_In"];
        defaultAnimationClips[1] = defaultAnimator["Idle"];
        defaultAnimationClips[2] = defaultAnimator["Default_Transition_Out"];
    }

    public virtual void ResetAnimations()
    {
        defaultAnimator["Default_Transition_In"] = defaultAnimationClips[0];
        defaultAnimator["Idle"] = defaultAnimationClips[1];
        defaultAnimator["Default_Transition_Out"] = defaultAnimationClips[2];
    }

    public virtual void UpdateIdle(AnimationClip clip)
    {
        defaultAnimator["Idle"] = clip;
    }

    public virtual void UpdateTransitionIn(AnimationClip clip)
    {
        defaultAnimator["Default_Transition_In"] = clip;
    }

    public virtual void UpdateTransitionOut(AnimationClip clip)
    {
        defaultAnimator["Default_Transition_Out"] = clip;
    }
}

[RequireComponent(typeof(NPCMovementController))]
public class NPCAnimatorControlRotation : NPCAnimatorControl
{
    /// <summary>
    /// Override controller that becomes active while the NPC faces LEFT.
    /// </summary>
    public AnimatorOverrideController secondAnimator;

    /// <summary>
    /// Snapshot of the second controller's original clips, indexed like defaultAnimationClips.
    /// </summary>
    AnimationClip[] secondAnimations = new AnimationClip[3]; 

    public override AnimationClip[] RelevantAnimations
    {
        get
        {
            // Every facing other than LEFT, RIGHT included, uses the default set.
            return npc.Facing() != CharacterController2D.DirectionFacing.LEFT ? defaultAnimationClips : secondAnimations;
        }
    }
    public override AnimationClip CurrentIdle
    {
        get
        {
            return npc.Facing() != CharacterController2D.DirectionFacing.LEFT ? defaultAnimator["Idle"] : secondAnimator["Idle"];
        }
    }
    public override AnimationClip CurrentTransitionIn
    {
        get
        {
            return npc.Facing() != CharacterController2D.DirectionFacing.LEFT ? defaultAnimator["Default_Transition_In"] : secondAnimator["Default_Transition_In"];
        }
    }
    public override AnimationClip CurrentTransitionOut
    {
        get
        {
            return npc.Facing() != CharacterController2D.DirectionFacing.LEFT ? defaultAnimator["Default_Transition_Out"] : secondAnimator["Default_Transition_Out"];
        }
    }

    public override void UpdateAnimatorPlaying(CharacterController2D.DirectionFacing d)
    {
        npc.Animator.runtimeAnimatorController = d == CharacterController2D.DirectionFacing.LEFT ? secondAnimator : defaultAnimator;
    }

    public void SetNewSecondAnimator(AnimatorOverrideController newAnimator)
    {
        // Re-read unless the active controller is the second one, which depends on facing.
        if (npc.Animator.runtimeAnimatorController != secondAnimator)
            defaultAnimator = npc.Animator.runtimeAnimatorController as AnimatorOverrideController;
        // Snapshots are retaken with the new second controller, so ResetAnimations restores its
        // clips; the active controller is then chosen for the current facing.
        secondAnimator = newAnimator;
        SetDefaultAnimations();
        UpdateAnimatorPlaying(npc.Facing());
    }

    protected override void SetDefaultAnimations()
    {
        base.SetDefaultAnimations();
        // Requires secondAnimator to be assigned before Set runs.
        secondAnimations[0] = secondAnimator["Default_Transition_In"];
        secondAnimations[1] = secondAnimator["Idle"];
        secondAnimations[2] = secondAnimator["Default_Transition_Out"];
    }

    public override void ResetAnimations()
    {
        base.ResetAnimations();

        secondAnimator["Default_Transition_In"] = secondAnimations[0];
        secondAnimator["Idle"] = secondAnimations[1];
        secondAnimator["Default_Transition_Out"] = secondAnimations[2];
    }

    public override void UpdateIdle(AnimationClip clip)
    {
        base.UpdateIdle(clip);
        // Each clip is written to both controllers so a custom clip stays in place when the NPC
        // turns and the active controller changes.
        secondAnimator["Idle"] = clip;
    }

    public override void UpdateTransitionIn(AnimationClip clip)
    {
        base.UpdateTransitionIn(clip);
        secondAnimator["Default_Transition_In"] = clip;
    }

    public override void UpdateTransitionOut(AnimationClip clip)
    {
        base.UpdateTransitionOut(clip);
        secondAnimator["Default_Transition_Out"] = clip;
    }
}
