/*
 * A climbing spot that allows only upward climbs from a point whose y differs from its top by more
 * than 0.25. Climbing plays the step-up animation and sound, optionally turning the character
 * toward the step's centre first. Teleporting uses the step-up animation as the exit animation.
 */
using UnityEngine;

public class StepUp : ClimbingSpot
{
    [SerializeField] private bool faceCenter = false;
    private BoxCollider2D stepUpCollider;

    protected override bool CanClimb(bool goingUp, Vector2 fromPoint)
    {
        // With a top at y 2.0, climbing up from 1.7 is allowed (gap 0.3) and from 1.8 is not (gap
        // 0.2); going down is never allowed.
        return goingUp && Mathf.Abs(fromPoint.y - TopPos.y) > 0.25f;
    }

    public override void Climb(bool goingUp, CharacterController2D character)
    {
        if (faceCenter)
        {
            FaceCenter(character);
        }

        // Play climbing up animation
        character.Animator.SetTrigger("Step_Up");
        PlayClimbingSFX(goingUp);
    }

    public override void TeleportToPos(bool goingUp, CharacterController2D character)
    {
        animOut = "Step_Up";
        base.TeleportToPos(goingUp, character);
    }

    private void FaceCenter(CharacterController2D character)
    {
        if (stepUpCollider == null)
        {
            // Fetched on first use and cached.
            stepUpCollider = GetComponent<BoxCollider2D>(); 
        }

        // A character left of the centre faces right, otherwise left.
        Vector3 stepUpCenter = stepUpCollider.bounds.center;     // coordinates in world space
        Vector3 playerPos = character.transform.position;

        // Turn to left or right
        character.FaceDirection((playerPos.x < stepUpCenter.x) ? "right" : "left");
    }
}
