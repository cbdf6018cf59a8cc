using DG.Tweening;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Base for climbable objects: top and bottom anchors, locating a spot under a point, and placing
/// the character at either end.
/// </summary>
public class ClimbingSpot : MonoBehaviour
{
    [SerializeField] protected float climbXOffset = 0.3f;
    [Header("Climbing Specific")]
    [SerializeField] protected Transform UpPos;
    [SerializeField] protected Transform DownPos;

    [Space]
    [SerializeField] protected EventReference OnClimbUpSFX;
    [SerializeField] protected EventReference OnClimbDownSFX;

    public Vector3 BottomPos => DownPos.position;
    public Vector3 TopPos => UpPos.position;

    protected string animOut;

    ///<summary>
    ///Returns transform to target depending if we are climbing up, or climbing down
    ///</summary>
    public virtual Transform TargetPos(bool goingUp)
    {
        return goingUp ? UpPos : DownPos;
    }

    /// <summary>
    /// Returns reference to climbable spot, if one is found on a climbable layer
    /// </summary>
    /// <param name="goingUp"> Whether we are going up or going down </param>
    public static ClimbingSpot Find (bool goingUp, Vector2 fromPoint)
    {
        // Only colliders on the "Climbable Surface" layer are checked, and the first that allows
        // this direction wins.
        int layerMask = LayerMask.GetMask(new string[] { "Climbable Surface" });

        foreach (Collider2D climbZone in Physics2D.OverlapPointAll(fromPoint, layerMask))
        {
            ClimbingSpot ladder = climbZone.GetComponent<ClimbingSpot>();
            if (ladder != null && ladder.CanClimb(goingUp, fromPoint))
                return ladder;
        }

        return null;
    }

    /// <summary>
    /// Teleports the player to top or bottom of climbable spot depending if they are going up or down.
    /// </summary>
    /// <param name="goingUp"> Whether we are going up or going down </param>
    public virtual void TeleportToPos(bool goingUp, CharacterController2D character)
    {
        if (character.CharacterState == CharacterController2D.State.DEAD)
            return;

        Transform position = goingUp ? UpPos : DownPos;

        CharacterController2D.DirectionFacing facing = character.Facing();
        // The character steps climbXOffset outward: facing left while going up, or right while
        // going down, shifts it left; otherwise right.
        float charOffset = ((goingUp && facing == CharacterController2D.DirectionFacing.LEFT) || (!goingUp && facing == CharacterController2D.DirectionFacing.RIGHT)) ? -climbXOffset : climbXOffset;
        // Only y comes from the target; x is the character's own x plus the offset.
        Vector3 charPos = new Vector3(character.transform.position.x + charOffset, position.position.y, character.transform.position.z);

        character.transform.position = charPos;

        if (character.GetType() == typeof(PlayerController))
            character.ObjectSprite.sortingOrder = 100;
    }

    protected virtual bool CanClimb(bool goingUp, Vector2 fromPoint)
    {
        float midHorizontalZone = GetComponent<Collider2D>().bounds.center.y;

        // Below the collider's centre only up is allowed; above it, only down.
        return (goingUp && fromPoint.y < midHorizontalZone) || (!goingUp && fromPoint.y > midHorizontalZone);
    }

    /// <summary>
    /// Begin Climbing
    /// </summary>
    /// <param name="goingUp"> If we're going up or down </param>
    public virtual void Climb(bool goingUp, CharacterController2D character) { }

    protected virtual void PlayClimbingSFX(bool goingUp)
    {
        // Going up with no up sound falls through and plays the down sound instead.
        if (goingUp && !OnClimbUpSFX.IsNull)
        {
            // Always attached to PlayerController, whoever is climbing.
            RuntimeManager.PlayOneShotAttached(OnClimbUpSFX, PlayerController.Instance.gameObject);
        }
        else if (!OnClimbDownSFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(OnClimbDownSFX, PlayerController.Instance.gameObject);
        }
    }

}
