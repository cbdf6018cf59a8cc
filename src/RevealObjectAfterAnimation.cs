/*
 * On state exit, re-enables the world item held by the animated object's IHidingSpot; objects
 * without that component, or spots hiding nothing, are left as they are.
 */
using UnityEngine;

/// <summary>
/// Reveals destroyed objects after an animation.
/// </summary>
public class RevealObjectAfterAnimation : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);

        IHidingSpot incomingHidingSpot = animator.GetComponent<IHidingSpot>();
        if (incomingHidingSpot != null)
        {
            GameObject currentWorldItemHidden = incomingHidingSpot.GetWorldItemHidden();
            
            if (currentWorldItemHidden == null)
            {
                return;
            }
            
            currentWorldItemHidden.SetActive(true);
            // Passing true lets inactive children be searched, so a disabled Interactable is still
            // found and switched back on.
            currentWorldItemHidden.GetComponentInChildren<Interactable>(true).gameObject.SetActive(true);
        }
    }
}
