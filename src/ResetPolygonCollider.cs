using UnityEngine;

/// <summary>
/// Used to reset colliders in boars and foxes to match the animations.
/// </summary>
public class ResetPolygonCollider : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        // Controllers whose names contain "Gate" keep their collider.
        if (animator.runtimeAnimatorController.name.Contains("Gate"))
        {
            return;
        }
        
        // Destroy takes effect at the end of the frame. The new PolygonCollider2D builds its shape
        // from the current sprite.
        Destroy(animator.GetComponent<PolygonCollider2D>());
        animator.gameObject.AddComponent<PolygonCollider2D>();        
    }
}
