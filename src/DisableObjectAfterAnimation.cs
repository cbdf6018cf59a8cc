using UnityEngine;

/// <summary>
/// Sets up an gameobject to be deactivated to increase performance, doesn't get destroyed so don't use this to hide.
/// </summary>
public class DisableObjectAfterAnimation : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Deactivated, not destroyed, so it stays in the scene and can be reactivated.
        animator.gameObject.SetActive(false);
    }
}
