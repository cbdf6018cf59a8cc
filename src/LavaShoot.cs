/*
 * Shuts a lava jet when a Stone-tagged collider stays in its trigger, playing the off animation
 * and disabling the blocking collider.
 */
using UnityEngine;
using Elendow.SpritedowAnimator;

public class LavaShoot : MonoBehaviour
{
    SpriteAnimator animator;
    Collider2D wallCollider;

    private void Awake()
    {
        animator = GetComponent<SpriteAnimator>();
        wallCollider = GetComponent<Collider2D>();
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (other.CompareTag("Stone"))
        {
            PhysicsObject po = other.GetComponent<PhysicsObject>();
            // A stone without a PhysicsObject counts at once; any other must be resting on ground.
            if (po != null && !po.Collisions.below) return; // VERY WORKAROUND
            animator.Play("Lava_Shoot_Off");
            wallCollider.enabled = false;
        }
    }
}
