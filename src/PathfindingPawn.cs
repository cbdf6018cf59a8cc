using Pathfinding;

using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;
using PixelCrushers;
using System.Linq;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Base for NPCs that path with the A* seeker around a BlockManager-controlled obstacle list.
/// </summary>
public class PathfindingPawn : NPCPawn
{
	#region Pathfinding Variables

	[Header("Pathfinding Details")]

	[SerializeField]
	private float retryRate;

	[SerializeField]
	protected BlockManager blockManager;

	[SerializeField]
	protected BlockManager.BlockMode blockMode; //Determines how the block manager blocks. Should probably be an abstract that applies to Blockers

	public List<SingleNodeBlocker> obstacles; //Obstacles that the pathfinding cannot pass through

	[SerializeField]
	protected Vector3Int targetPosition;

	protected Seeker seeker;
	protected BlockManager.TraversalProvider blockTraversal;
	protected Path currentPath;
	protected int nextWaypoint;

	private bool hasBeenBlocked;

	//Index of the current target position for pawns that cycle through positions
	protected int currentTarget = -1;

	#endregion

	#region Pathfinding

	public override void Start()
	{
		base.Start();

		seeker = GetComponent<Seeker>();
		if (seeker == null)
		{
			// Without a Seeker the pawn skips all pathing setup and subscriptions.
			return;
		}

		blockManager = MapManager.Instance.GetComponent<BlockManager>();

		if(blocker != null)
		{
			obstacles.Add(blocker);
		}
		blockTraversal = new BlockManager.TraversalProvider(blockManager, blockMode, obstacles);

		seeker.pathCallback += OnPathFound; //Target Pathfinding event
		PlayerPawn.OnPlayerStartedMove += DoubleCheckPathValidity;

		// Random 0.5 to 1 s delay spreads out the first path requests of pawns that start
		// together.
		Invoke("GoToNextPos", Random.Range(0.5f, 1f)); //What a pathfinding pawn does when it doesn't have a path to follow
	}

	#region Debug
	private void LateUpdate()
	{
		// While blocked the path is dropped every frame; it is rebuilt once on return to NORMAL.
		if(State == CharacterController2D.State.BLOCKED)
		{
			RemoveCurrentPathDetails();
			hasBeenBlocked = true;
		}
		else if(hasBeenBlocked && State == CharacterController2D.State.NORMAL)
		{
			RecalculatePath();
			hasBeenBlocked = false;
		}
	}
	#endregion

	protected virtual void DoubleCheckPathValidity()
	{
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// Start subscribes on the first enable; seeker is still null then.
		if (seeker == null)
		{
			return;
		}

		seeker.pathCallback += OnPathFound;
		PlayerPawn.OnPlayerStartedMove += DoubleCheckPathValidity;
	}

	public override void OnDisable()
	{
		base.OnDisable();

		if (seeker == null)
		{
			return;
		}

		seeker.pathCallback -= OnPathFound;
		PlayerPawn.OnPlayerStartedMove -= DoubleCheckPathValidity;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		if (seeker == null)
		{
			return;
		}

		seeker.pathCallback -= OnPathFound;
		PlayerPawn.OnPlayerStartedMove -= DoubleCheckPathValidity;
	}

	public void SetNewTargetPos(Vector3Int pos)
	{
		targetPosition = pos;
		RecalculatePath();
	}

	protected void RecalculatePath()
	{
		RemoveCurrentPathDetails();
		FindPath();
	}

	protected void RemoveCurrentPathDetails()
	{
		currentPath = null;
		currentMove?.Kill(false);
		currentMove = null;
	}

	protected virtual void GoToNextPos()
	{
		RemoveCurrentPathDetails();

		FindTarget();

		FindPath();
    }

	protected virtual void FindTarget() //Intended as the virtual function to determine the target position
	{
	}

	protected void FindPath()
	{
		// No request when already at the target, so OnPathFound and its chain of moves do not run.
		if (CurrentPosition == targetPosition)
		{
			return;
		}

		//This pathfinding pawn's finding a path to the target position using the block managed traversal provider
		ABPath newPath = ABPath.Construct(CurrentPosition, targetPosition, null);
		newPath.traversalProvider = blockTraversal;
		// Partial paths let the pawn get as close as possible when the target is unreachable.
		newPath.calculatePartial = true;
		// The constraint keeps the start and end node snapping to nodes the traversal provider
		// allows.
		newPath.nnConstraint = new WTIHConstraint { provider = newPath.traversalProvider, path = newPath };

		seeker.StartPath(newPath);
	}

	protected void OnPathFound(Path p)
	{
		if (p.error)
		{
			Debug.Log(name + ": " + p.errorLog);

			// Errors retry after retryRate seconds; this retries indefinitely if the path keeps
			// failing.
			Invoke("FindPath", retryRate);
			return;
		}

		currentPath = p;
		nextWaypoint = 0;


		//Make sure we retrieve the waypoint that corresponds to our position it we don't start on tile centered within the path
		for (int i = 0; i < currentPath.vectorPath.Count; i++)
		{
			// Starts after the waypoint matching the current tile (0.1 tolerance), so the pawn
			// never steps onto its own tile.
			if (System.Math.Abs(currentPath.vectorPath[i].x - CurrentPosition.x) < 0.1f
								&& System.Math.Abs(currentPath.vectorPath[i].y - CurrentPosition.y) < 0.1f)
			{
				nextWaypoint = i + 1;
				break;
			}
		}

		MoveToNextWaypoint();
	}

	protected virtual void MoveToNextWaypoint()
	{
		// An exhausted path hands over to GoToNextPos, which picks the next target in subclasses.
		if (nextWaypoint >= currentPath.vectorPath.Count)
		{
			GoToNextPos();
			return;
		}

		Vector3Int newPosInt = new Vector3Int(Mathf.RoundToInt(currentPath.vectorPath[nextWaypoint].x), Mathf.RoundToInt(currentPath.vectorPath[nextWaypoint].y), 0);
		Vector2 orientation = new Vector2(newPosInt.x - CurrentPosition.x, newPosInt.y - CurrentPosition.y);

		nextWaypoint++;
		MoveForward(orientation, true);
	}

	protected override void PerformOnCompleteMove(Vector2 orientation, bool canMove, TileBase targetTile)
	{
		base.PerformOnCompleteMove(orientation, canMove, targetTile);

		if(currentPath == null)
		{
			return;
		}

		//"Do we have anywhere left to go?" check for path destination
		if (HasValidNextWaypoint(nextWaypoint) && CaresAboutPlayer())
		{
			Vector3 nextWaypointDest = currentPath.vectorPath[nextWaypoint];
			if (System.Math.Abs(nextWaypointDest.x - PlayerPawn.Instance.CurrentPosition.x) < 0.1f
				&& System.Math.Abs(nextWaypointDest.y - PlayerPawn.Instance.CurrentPosition.y) < 0.1f)
			{
				RecalculatePath();
				return; //We have to recalculate the path so we don't end up going into the player
			}
		}

		MoveToNextWaypoint();
	}

	private bool HasValidNextWaypoint(int forWaypoint)
	{
		// The parameter is unused; the field nextWaypoint is checked.
		return currentPath.vectorPath != null && currentPath.vectorPath.Count > 0 && nextWaypoint < currentPath.vectorPath.Count;
	}

	private bool CaresAboutPlayer()
	{
		bool ignoringPlayer = obstacles.Contains(PlayerPawn.Instance.Blocker);

		// OnlySelector with the player listed, or AllExceptSelector without it, both mean the
		// player blocks this pawn.
		return (blockMode == BlockManager.BlockMode.OnlySelector & (ignoringPlayer)) || (blockMode == BlockManager.BlockMode.AllExceptSelector & !ignoringPlayer);
	}

	#endregion
}

/// <summary>
/// Class for pathing algorithms found from:
/// https://arongranberg.com/astar/docs/follow_blocked.html
/// Wiki Page that really helped out with getting the AI networking.
/// </summary>
public class WTIHConstraint : PathNNConstraint
{
	/// <summary> Reference to the used block manager. Set by BlockManager.Apply </summary>
	public ITraversalProvider provider;

	/// <summary> The path that is calculated. Set by Pathfinding.Path.nnConstraint propety </summary>
	public Path path;

	public WTIHConstraint()
	{
		// Also requires walkable nodes on top of the traversal check.
		constrainWalkability = true;
	}

	public override bool Suitable(GraphNode node)
	{
		return base.Suitable(node) && provider.CanTraverse(path, node);
	}
}
