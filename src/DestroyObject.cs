using UnityEngine;

/// <summary>
/// Used in animation state to destroy its associated gameobject.
/// </summary>
public class DestroyObject : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Removes the whole GameObject, Animator included, when the state exits.
        Destroy(animator.gameObject);
    }
}
