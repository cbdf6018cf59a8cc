using UnityEngine;

/// <summary>
/// Sets up an animator to be in the sleeping state to avoid having to call it manually.
/// </summary>
public class EnsureIsSleeping : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The Animator must define a bool parameter named "IsSleeping".
        animator.SetBool("IsSleeping", true);
    }
}
