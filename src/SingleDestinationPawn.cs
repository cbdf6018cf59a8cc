using DG.Tweening;
using UnityEngine;

/// <summary>
/// Pathfinds to the first and only position provided within the AIPath unless a new target is provided. 
/// </summary>
public class SingleDestinationPawn : PathfindingPawn
{
	#region Main Variables

	public Transform target; //object to follow
	protected Transform lastTarget; //The object that was followed last

	#endregion

	#region Pathing

	protected override void GoToNextPos()
	{
		RemoveCurrentPathDetails();

		// No target means the pawn stands still after dropping its path.
		if(target == null)
		{
			return;
		}

		FindTarget();
		FindPath();
	}

	protected override void FindTarget()
	{
		lastTarget = target;
		if(target == PlayerPawn.Instance.transform)
		{
			delayInBetweenMoves = 0; //If this is following the player they move faster
		}

		//Make sure whatever we're targetting does not move because we would have already passed it
		PawnController pawn = target.GetComponent<PawnController>();
		if (pawn != null)
		{
			targetPosition = pawn.CurrentPosition;
			return;
		}


		// Non-pawn targets use their rounded transform position.
		targetPosition = new Vector3Int(Mathf.RoundToInt(target.position.x), Mathf.RoundToInt(target.position.y), 0);
	}

	protected virtual void FixedUpdate()
	{
		// BlockPlayer is true only while the pawn is not mid-move.
		BlockPlayer = currentMove == null || !currentMove.IsActive();

		//New Object to follow? Restart
		if (target != lastTarget)
		{
			GoToNextPos();
		}
	}

	#endregion
}
