using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// For silver boulders. Kind of has a weird destination process that doesn't make sense later on in developement when I move everything to PathfindingPawn, 
/// but this was the first one I made.
/// </summary>
public class BoulderPawn : PathfindingPawn
{
	#region Boulder Settings

	[Header("Boulder Settings")]

	[SerializeField]
	private float timeAtDestination;

	public Vector3Int[] ironPositions, glassPositions, ammolitePositions, obsidianPositions;

	private int nextPositionIndex;

	#endregion

	#region Save/Load

	public override string RecordData()
	{
		// The index is copied into p_data before the base serialises it, otherwise the saved value
		// would be stale.
		p_data.optionalNextPosIndex = nextPositionIndex;

		return base.RecordData();
	}

	public override void ApplyData(string s)
	{
		base.ApplyData(s);

		// Read after the base has filled p_data from the string.
		nextPositionIndex = p_data.optionalNextPosIndex;
	}

	#endregion

	#region Pathing

	public override void Start()
	{
		// An empty or null goal means no gathering is in progress, so the boulder stays inactive
		// and skips all pathing setup.
		bool canGather = !string.IsNullOrEmpty(Gatherer.Goal);
		gameObject.SetActive(canGather); //We only want to be present and active when the Gatherer is actually active
		if (!canGather)
		{
			return;
		}

		base.Start();

		// The base added blocker to obstacles; taking it out and rebuilding the traversal provider
		// keeps the boulder's own blocker out of its path checks.
		if(blocker != null)
		{
			obstacles.Remove(blocker); //Boulders don't block
		}
		blockTraversal = new Pathfinding.BlockManager.TraversalProvider(blockManager, blockMode, obstacles);
	}

	protected override void GoToNextPos()
	{
		//If the target position is the same as the current position and there is no more waypoints then we've reached the gem; disable this pawn
		if (currentPath != null && nextWaypoint >= currentPath.vectorPath.Count && targetPosition == Vector3Int.zero)
		{
			// Vector3Int.zero is the sentinel FindTarget sets once every gem site is used, so this
			// disables the boulder at that point.
			if (CurrentPosition == targetPosition)
			{
				gameObject.SetActive(false);
				return;
			}
		}

		base.GoToNextPos();
	}

	protected override void FindTarget()
	{
		// Iron is the default when the goal names none of the other gems.
		Vector3Int[] targetPositions = ironPositions;

		//Intentionally avoiding using switch in case the goal value isn't properly cased.
		if (Gatherer.Goal.Contains("Glass"))
		{
			targetPositions = glassPositions;
		}
		else if (Gatherer.Goal.Contains("Ammolite"))
		{
			targetPositions = ammolitePositions;
		}
		else if (Gatherer.Goal.Contains("Obsidian"))
		{
			targetPositions = obsidianPositions;
		}

		// Past the last site the target becomes zero; the index still increments, so it keeps
		// growing past Length.
		if(nextPositionIndex >= targetPositions.Length)
		{
			targetPosition = Vector3Int.zero; //Pie up in the sky goal that we hopefully DIDN'T reach
		}
		else
		{
			targetPosition = targetPositions[nextPositionIndex];
		}

		nextPositionIndex++;
	}

	protected override void PerformOnCompleteMove(Vector2 orientation, bool canMove, TileBase targetTile)
	{
		// Indices 0 and 2 of obsidianPositions are the two elevator ends, so obsidianPositions
		// needs at least three entries or this throws.
		if (CurrentPosition == obsidianPositions[0] || CurrentPosition == obsidianPositions[2])
		{
			StartCoroutine(TakeMinerElevator(orientation, canMove, targetTile));
			return;
		}

		if (CurrentPosition == targetPosition)
		{
			StartCoroutine(PerformSmallPauseAtDestination(orientation, canMove, targetTile));
			return;
		}

		base.PerformOnCompleteMove(orientation, canMove, targetTile);
	}

	/// <summary>
	/// Allows visual time to decrement progress towards the goal (quest node viewing)
	/// </summary>\
	/// <param name="orientation"></param>
	/// <param name="targetTile"></param>
	private IEnumerator PerformSmallPauseAtDestination(Vector2 orientation, bool canMove, TileBase targetTile)
	{
		yield return new WaitForSeconds(timeAtDestination);

		//We still want to do the final check to see what we're stepping on and any interaction that would happen if the boulder
		//were stepped on normally
		base.PerformOnCompleteMove(orientation, canMove, targetTile);
	}

	private IEnumerator TakeMinerElevator(Vector2 orientation, bool canMove, TileBase targetTile)
	{
		//Go to the opposite position from the one we're on
		Vector3Int pos = CurrentPosition == obsidianPositions[0] ? obsidianPositions[2] : obsidianPositions[0];

		// BLOCKED stops LateUpdate-driven path resets from cutting the elevator tweens short.
		State = CharacterController2D.State.BLOCKED; //So we don't lose the elevator animation later on

		float originalZ = transform.position.z;
		PlayVerticalAnimation(false, pos).OnComplete(() =>
		{
			//Go in and teleport to the opposite side
			transform.position = new Vector3(pos.x, pos.y, originalZ + 1);

			PlayVerticalAnimation(true, pos, 0.75f).OnComplete(() =>
			{
				State = CharacterController2D.State.NORMAL; //Back to normal
				base.PerformOnCompleteMove(orientation, canMove, targetTile);

				//Back to our original z
				transform.position = new Vector3(pos.x, pos.y, originalZ);

				GoToNextPos(); //All done here!
			});
		});

		yield return null;
	}
}

#endregion
