/*
 * Walks the merchant in a loop through endPathPositions and passes interaction to the attached
 * Merchant component. When the player starts moving, a missing or empty path makes the merchant
 * pick its next target and path again.
 */
using Pathfinding;
using PixelCrushers.DialogueSystem;


using UnityEngine;

public class MerchantPawn : PathfindingPawn
{
    #region Merchant Main Variables

    public Vector3Int[] endPathPositions;

    private Merchant merchant;
    #endregion

    #region Pathfinding

    protected override void DoubleCheckPathValidity()
    {
        if (currentPath == null || currentPath.vectorPath == null || currentPath.vectorPath.Count <= 0)
        {
            GoToNextPos();
        }
    }

    protected override void FindTarget()
    {
        // currentTarget starts at -1, so the first call picks index 0; with three positions the
        // order is 0, 1, 2, 0, and so on.
        currentTarget = (currentTarget + 1) % endPathPositions.Length;
        targetPosition = endPathPositions[currentTarget];
    }
    #endregion

    #region Interact

    public override void ActionOnInteract()
    {
        if (merchant == null)
        {
            //Optimizing this so we don't retrieve the merchant every interaction but instead once  only when we need to
            merchant = GetComponent<Merchant>();
        }

        // When the merchant isn't interactable, the base interaction is skipped as well.
        if (!merchant.IsInteractable())
        {
            return;
        }

        merchant.OnInteract();

        base.ActionOnInteract();
    }

    #endregion
}
