using UnityEngine;

/// <summary>
/// Climb spot that plays a single climb animation and faces the character toward it.
/// </summary>
public class Ledge : ClimbingSpot
{
    [SerializeField] private CharacterController2D.DirectionFacing requiredRotation;
    [SerializeField] private bool requireRotation = true;

    public override void TeleportToPos(bool goingUp, CharacterController2D character)
    {
        animOut = "Climb_Up"; // Ledges always end in climc up animations
        base.TeleportToPos(goingUp, character);
    }

    /// <summary>
    /// Actually nitty gritty climbing. Reads whether we are climbing up or down to know which target postion to go to
    /// </summary>
    /// <param name="goingUp"> If we're going up or down </param>
    public override void Climb(bool goingUp, CharacterController2D character)
    {
        string state = goingUp ? "Climb_Up" : "Climb_Down";

        if (requireRotation)
        {
            // The enum name is passed as a string, so FaceDirection must accept "LEFT" and "RIGHT"
            // as written.
            character.FaceDirection(requiredRotation.ToString());
        }
        else
        {
            // If no explicit rotation is required, face the object based on relation to the player
            CharacterController2D.DirectionFacing dir = character.transform.position.x < transform.position.x ? CharacterController2D.DirectionFacing.RIGHT : CharacterController2D.DirectionFacing.LEFT;
            character.FaceDirection(dir.ToString());
        }
        character.Animator.SetTrigger(state);

        // Ledges always play their sound here, while Ladder never calls it.
        PlayClimbingSFX(goingUp);
    }
}
