using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;

using System.Linq;

using DG.Tweening;
using Pathfinding;

using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Chicken that runs from the adjacent player until it reaches one of positionGoals, then walks
/// itself to targetPosition.
/// </summary>
public class ChickenPawn : PathfindingPawn
{
    #region Chicken Settings

    private bool tryingToFlee;
    private bool secure;
    private bool atFinalPosition;

    public Vector3Int[] positionGoals = new Vector3Int[]
    {
        new Vector3Int(33, 14, 0),
        new Vector3Int(34, 11, 0)
    };

    #endregion

    #region Pathfinding and Flee Handling

    public override void OnEnable()
    {
        base.OnEnable();

        PlayerPawn.OnPlayerStartedMove -= Flee;
        PlayerPawn.OnPlayerStartedMove += Flee;
        // Re-enabling resets the herding state, so a chicken disabled mid-herd starts unsecured
        // again.
        secure = tryingToFlee = false;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        PlayerPawn.OnPlayerStartedMove -= Flee;
    }

    /// <summary>
    /// Empty override: no automatic target cycling; movement comes only from Flee and from FindPath
    /// once secure.
    /// </summary>
    protected override void GoToNextPos()
    {
        //Prevent the chicken from doing anything until the player talks to them
    }

    private void Flee()
    {
        // BlockPlayer is true until the ChickenHerder quest has started, which also disables
        // fleeing.
        BlockPlayer = QuestMachine.GetQuestState("ChickenHerder") == QuestState.WaitingToStart;
        if (BlockPlayer || secure)
        {
            return; //Only want to chicken to flee once learning about the goal
        }

        if (currentMove != null && currentMove.IsActive())
        {
            currentMove.Kill(true);
        }

        float dist = Vector3.Distance(PlayerPawn.Instance.CurrentPosition, CurrentPosition);

        // Only flees when the player is on the same tile or closer than one unit; diagonal
        // neighbours (about 1.41) don't count.
        tryingToFlee = dist < 1;
        if (!tryingToFlee)
        {
            return;
        }

        Vector3Int realPlayerPos = new Vector3Int(Mathf.RoundToInt(PlayerPawn.Instance.transform.position.x), Mathf.RoundToInt(PlayerPawn.Instance.transform.position.y), 0);

        //The player is a threat! Therefore spook and fake them out.

        //See if we can move away from the player; move back and away
        Vector3Int pos = CurrentPosition + CurrentPosition - realPlayerPos;

        TileBase tile;
        if (CanMove(pos, out tile))
        {
            Vector2 orientation = new Vector2(pos.x - CurrentPosition.x, pos.y - CurrentPosition.y);

            MoveForward(orientation, true);
            return;
        }

        if (FleeToNextBestPos(realPlayerPos, pos))
        {
            return;
        }

        // Fully cornered: fall back to a normal path towards targetPosition.
        FindPath(); //This pos doesn't work! Try a different way
    }

    private bool FleeToNextBestPos(Vector3Int actualPlayerPos, Vector3Int idealFleePos)
    {
        //Since we can't flee straight away, try to move in the direction but as straight as possible (this logic is so flawed lol, since the chicken could end up going to the same place it did last turn)
        Vector3Int[] poses = new Vector3Int[]
        {
            CurrentPosition + new Vector3Int(1, 0, 0),
            CurrentPosition + new Vector3Int(0, -1, 0),
            CurrentPosition + new Vector3Int(-1, 0, 0),
            CurrentPosition + new Vector3Int(0, 1, 0),
        };

        //Find available options
        TileBase tile;
        System.Collections.Generic.List<Vector3Int> validPoses = new System.Collections.Generic.List<Vector3Int>();
        foreach (Vector3Int p in poses)
        {
            // The straight-away tile already failed in Flee, so it is skipped here.
            if (p == idealFleePos)
            {
                continue;
            }

            if (CanMove(p, out tile) && p != actualPlayerPos)
            {
                validPoses.Add(p);
            }
        }

        if (validPoses.Count <= 0)
        {
            return false; //No options, completely cornered!
        }


        // Ties keep the earlier entry in the order right, down, left, up.
        Vector3Int bestPos = validPoses[0];
        float distance = Vector3.Distance(targetPosition, bestPos);
        if (validPoses.Count > 1)
        {
            //Find the most viable option, the one that's closest to the target position
            for (int p = 1; p < validPoses.Count; p++)
            {
                Vector3Int pos = validPoses[p];
                float otherDist = Vector3.Distance(targetPosition, pos);
                if (otherDist < distance)
                {
                    bestPos = pos;
                    distance = otherDist;
                }
            }
        }

        // Re-checked before moving, although validPoses already passed CanMove.
        if ((CanMove(bestPos, out tile)))
        {
            Vector2 orientation = new Vector2(bestPos.x - CurrentPosition.x, bestPos.y - CurrentPosition.y);
            MoveForward(orientation, true);

            return true;
        }

        return false;
    }

    //Chickens don't move onto the player tile!
    public override bool CanMove(Vector3Int pos, out TileBase correspondingTile)
    {
        // Rounded transform position is used rather than CurrentPosition so the tile the player is
        // moving into also counts.
        Vector3Int realPlayerPos = new Vector3Int(Mathf.RoundToInt(PlayerPawn.Instance.transform.position.x), Mathf.RoundToInt(PlayerPawn.Instance.transform.position.y), 0);
        correspondingTile = MapManager.GetTile(pos);
        if (realPlayerPos == pos)
        {
            return false;
        }

        if (MapManager.Instance.MapInfo.CheckPawnOnTile(pos))
        {
            return false;
        }

        TileBase tile;
        return base.CanMove(pos, out tile);
    }

    protected override void PerformOnCompleteMove(Vector2 orientation, bool canMove, TileBase targetTile)
    {
        // Every move while unsecured drops the path, so only Flee drives the chicken until it is
        // secure.
        if (!secure)
        {
            currentPath = null; //Chicken freaks out
        }

        //Security reached!
        if (!secure && positionGoals.Contains(CurrentPosition))
        {
            if (blocker != null)
            {
                // The player's blocker is added only if the chicken has its own blocker, yet the
                // provider is rebuilt either way.
                obstacles.Add(PlayerPawn.Instance.Blocker); //We don't want the player to scare the chicken away anymore
            }
            blockTraversal = new BlockManager.TraversalProvider(blockManager, blockMode, obstacles);

            secure = true;
            atFinalPosition = false;
            delayInBetweenMoves = 0.25f; //Add a small pause between moves to stretch out the time it takes to compelte the herding task
            
            RemoveCurrentPathDetails();
            FindPath(); //Find a new path now that the chicken's back in play

            // Stops fleeing for good; OnEnable subscribes again if the chicken is re-enabled.
            PlayerPawn.OnPlayerStartedMove -= Flee;
        }

        //The actual goal
        if (CurrentPosition.x == targetPosition.x)
        {
            if (CurrentPosition.y == targetPosition.y)
            {
                // atFinalPosition makes the rescue message fire once per securing.
                if (!atFinalPosition)
                {
                    Debug.Log("Rescued Chicken");
                    atFinalPosition = true;

                    MessageSystem.SendMessage(this, "Rescued", "Beet Chicken");
                }
            }
        }

        base.PerformOnCompleteMove(orientation, canMove, targetTile);
    }

    #endregion
}
