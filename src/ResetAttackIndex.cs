using UnityEngine;

/// <summary>
/// Used to reset combo attack for player or enemy on attack states enter.
/// </summary>
public class ResetAttackIndex : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The Animator needs an int parameter "Attack". Setting it to 0 restarts the combo.
        animator.SetInteger("Attack", 0);
    }
}
