using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Ferry that carries the player to a given tile and then returns to where the trip started.
/// </summary>
public class FerryPawn : PathfindingPawn
{
    [Header("Boarding Setting")]
    [SerializeField]
    private float totalBoardingTime = 2;

    public override void ActionOnInteract()
    {
        base.ActionOnInteract();

        //Activate dialogue
        transform.BroadcastMessage("OnUse", PlayerPawn.Instance.transform, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Empty so the ferry sits still until MoveToLocation gives it a destination.
    /// </summary>
    protected override void GoToNextPos()
    {
    }

    /// <summary>
    /// Coroutine: fades the player onto the ferry, travels, drops the player on a free neighbour
    /// tile, then heads back.
    /// </summary>
    public IEnumerator MoveToLocation(Vector3Int finalPos)
    {
        //Block player imput so they cant move during the transition
        PlayerPawn.Instance.State = CharacterController2D.State.BLOCKED;

        // Stops any running player step so it cannot fight the boarding tween.
        PlayerPawn.Instance.CurrentMove?.Kill(false);

        if (QuestMachine.GetQuestNodeState("SurviveSorrowValley", "Take Boat Home") != QuestNodeState.True)
        {
            QuestMachine.SetQuestNodeState("SurviveSorrowValley", "Take Boat Home", QuestNodeState.True);
        }

        //Actual start and stop positions for the ferry
        Vector3Int startingPos = new Vector3Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y), 0);

        //Let some time pass for fade-out effect
        Sequence boarding = DOTween.Sequence();
        boarding.Insert(0,
            PlayerPawn.Instance.transform.DOMove(new Vector3(transform.position.x, transform.position.y, PlayerPawn.Instance.transform.position.z), totalBoardingTime))
            .Insert(0.75f,
                PlayerPawn.Instance.PawnAnimator.SpriteRenderer.DOFade(0, 1));

        //We need to wait for load-in animation to finish
        yield return new WaitUntil(() => !boarding.IsPlaying());

        PlayerPawn.InFerry = this; //Player will no longer call CheckTilesSurroundingPlayer but instead this
        delayInBetweenMoves = 0;
        RemoveCurrentPathDetails();
        targetPosition = finalPos; //FindPath will also set the current pathing destination
        FindPath();
        // Waits until the ferry's own position equals finalPos; a path that cannot reach it keeps
        // this coroutine waiting.
        yield return new WaitUntil(() => CurrentPosition == finalPos);

        PlayerPawn.InFerry = null; //We're done with that for now
        PlayerPawn.Instance.transform.position = new Vector3(finalPos.x, finalPos.y, PlayerPawn.Instance.transform.position.z); //We need to reset the player's position to the exact center of the tile

        //Now its time to load them off
        boarding?.Kill(false);
        boarding = DOTween.Sequence();
        //Find a tile to place the pawn on based on the ferry's perspective
        Vector3Int[] poses = new Vector3Int[]
        {
            new Vector3Int(finalPos.x, finalPos.y + 1, 0),
            new Vector3Int(finalPos.x, finalPos.y - 1, 0),
            new Vector3Int(finalPos.x + 1, finalPos.y, 0),
            new Vector3Int(finalPos.x - 1, finalPos.y, 0)
        };

        TileBase tile;
        // First free tile in order up, down, right, left; if none is free the player's current
        // position is left unchanged.
        foreach (Vector3Int p in poses)
        {
            if (PlayerPawn.Instance.CanMove(p, out tile))
            {
                PlayerPawn.Instance.OverrideCurrentPos(p);
                break;
            }
        }
        boarding.Insert(0,
            PlayerPawn.Instance.transform.DOMove(new Vector3(PlayerPawn.Instance.CurrentPosition.x, PlayerPawn.Instance.CurrentPosition.y, PlayerPawn.Instance.transform.position.z), totalBoardingTime))
            .Insert(0.25f,
                PlayerPawn.Instance.PawnAnimator.SpriteRenderer.DOFade(1, 1));

        yield return new WaitUntil(() => !boarding.IsPlaying());

        PlayerPawn.Instance.State = CharacterController2D.State.NORMAL; //Player is free to move now
        // Return trip is slower than the 0-delay crossing.
        delayInBetweenMoves = 0.25f;
        RemoveCurrentPathDetails();
        targetPosition = startingPos;
        FindPath(); //Go back to start
    }

    protected override void PerformOnCompleteMove(Vector2 orientation, bool canMove, TileBase targetTile)
    {
        base.PerformOnCompleteMove(orientation, canMove, targetTile);

        // Runs after the base move so the player check uses the ferry's updated position.
        if (PlayerPawn.InFerry == this)
        {
            //Player is travelling with this ferry, so we need you to check if the player should continue to move
            PlayerPawn.Instance.CheckTilesSurroundingPlayer(CurrentPosition, false);
        }
    }
}
