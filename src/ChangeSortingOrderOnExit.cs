using UnityEngine;

/// <summary>
/// Used to change the sorting order of sprites after finishing an animation (ex. stop working in crops).
/// </summary>
public class ChangeSortingOrderOnExit : StateMachineBehaviour
{
    [SerializeField] private int finalSortingOrder;

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The SpriteRenderer must sit on the same object as the Animator.
        SpriteRenderer sRenderer = animator.GetComponent<SpriteRenderer>();

        sRenderer.sortingOrder = finalSortingOrder;

    }
}
