using DG.Tweening;
using FMODUnity;
using UnityEngine;

public class Ladder : ClimbingSpot
{
    [Header("Ladder Specific")]
    [SerializeField] private SpriteRenderer ladderSprite;

    [Space]
    [SerializeField] private bool useLedgeAnimation = false;
    [SerializeField] private AnimationClip[] climbingUpAnimations;
    [SerializeField] private AnimationClip[] climbingDownAnimations;
    [Space]
    [SerializeField] private int amountOfLoopsRequired = 5;

    public int TotalStepsRequired => amountOfLoopsRequired;
    public int currentStep; // To use for animation sequence index

    public override void TeleportToPos(bool goingUp, CharacterController2D character)
    {
        // All three clip slots are the "Up" names, filled with up or down clips in Climb, so one
        // exit state serves both directions.
        animOut = "Ladder_Get_Off_Up"; // Always get off at the top
        base.TeleportToPos(goingUp, character);
    }

    /// <summary>
    /// Actually nitty gritty climbing. Reads whether we are climbing up or down to know which target postion to go to
    /// Plays climb animations in the direciton we are going. IE: Getting On Ladder Up, Climbing On Ladder Up, Getting Off Ladder Up
    /// </summary>
    /// <param name="goingUp"> If we're going up or down </param>
    public override void Climb(bool goingUp, CharacterController2D character)
    {
        character.FaceDirection("right");

        AnimatorOverrideController holder = character.Animator.runtimeAnimatorController as AnimatorOverrideController;
        // Each direction's array needs at least three clips: grab, loop, get off.
        holder["Ladder_Grab_Up"] = goingUp ? climbingUpAnimations[0] : climbingDownAnimations[0];
        holder["Ladder_Climbing_Loop_Up"] = goingUp ? climbingUpAnimations[1] : climbingDownAnimations[1];
        holder["Ladder_Get_Off_Up"] = goingUp ? climbingUpAnimations[2] : climbingDownAnimations[2];

        // Going up counts from 0; going down starts at TotalStepsRequired + 1.
        currentStep = goingUp ? 0 : TotalStepsRequired + 1;

		if (useLedgeAnimation)
		{
			character.Animator.SetTrigger(goingUp ? "Climb_Up" : "Climb_Down");
		}
		else
		{
			// 1 while the required loop count is zero or more, otherwise -1.
			character.Animator.SetInteger("Using_Ladder", TotalStepsRequired >= 0 ? 1 : -1);
			character.DisableVerticalGravity(0);
		}

		if (ladderSprite == null)
            ladderSprite = GetComponent<SpriteRenderer>();

        // Drawn one order above the ladder so the character shows in front of it.
        character.ObjectSprite.sortingOrder = ladderSprite.sortingOrder + 1;

        // Lined up with the anchor it starts from: bottom going up, top going down.
        float ladderX = goingUp ? DownPos.position.x : UpPos.position.x;

        character.transform.position = new Vector3(ladderX, character.transform.position.y, character.transform.position.z);
    }

    protected override bool CanClimb(bool goingUp, Vector2 fromPoint)
    {
        // The point must be within 0.5 vertically of the start end.
        return (goingUp && Mathf.Abs(fromPoint.y - BottomPos.y) < 0.5f) || (!goingUp && Mathf.Abs(fromPoint.y - TopPos.y) < 0.5f);
    }

    /// <summary>
    /// Returns the Y position at the top of the climbing loop.
    /// </summary>
    /// <param name="yGap"> How much Y each climb segement is worth </param>
    public float GetTopOfLoop(float yGap)
    {
        // E.g. bottom y 0, yGap 0.4 and 5 steps give 2.
        return DownPos.position.y + yGap * TotalStepsRequired;
    }
}
