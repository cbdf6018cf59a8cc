using PixelCrushers;
using UnityEngine;

/// <summary>
/// Used to reset an NPC animationmodifier on exit based on state exit. Just added for completeness sake.
/// </summary>
public class ResetAnimationOverrideOnExit : StateMachineBehaviour
{
    private NPCMovementController npc;
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (npc == null)
        {
            // Needs an NPCMovementController on the Animator's object. It is cached after the
            // first lookup.
            npc = animator.GetComponent<NPCMovementController>();
        }
        npc.animatorControl.ResetAnimations();
    }
}
