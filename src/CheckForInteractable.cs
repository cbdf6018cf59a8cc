using UnityEngine;

/// <summary>
/// Used when finishing a state to check if there are any interactable items nearby.
/// </summary>
public class CheckForInteractable : StateMachineBehaviour
{
    // checks if there is an interactable on state exit
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Only Player-tagged animators trigger the check.
        if (!animator.CompareTag("Player"))
            return;

        CheckColliders();
    }

    private void CheckColliders()
    {
        BoxCollider2D collider = PlayerController.Instance.Collider2D as BoxCollider2D;
        // The box uses the collider's size around its world-space centre, without rotation, on the
        // "Usable" layer only.
        Collider2D[] hitColliders = Physics2D.OverlapBoxAll(new Vector2(collider.bounds.center.x, collider.bounds.center.y), collider.size, 0f, LayerMask.GetMask("Usable"));

        foreach (Collider2D hit in hitColliders)
        {
            if (hit == null)
                return;

            Interactable interactable = hit.GetComponent<Interactable>();
            // Calls the trigger handler directly, so objects already overlapping are treated as
            // just entered.
            interactable?.OnTriggerEnter2D(PlayerController.Instance.Collider2D);
        }
    }
}
