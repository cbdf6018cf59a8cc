/*
 * Repairable cave hole whose working state means clogged. OnRepair clogs a broken hole by spending
 * the required items and unclogs a working one by returning them. IsClogged tracks a working
 * status, including after save data is applied. The trigger collider tracks whether the player is
 * inside the prowl area.
 */
using UnityEngine;
using RepairStatus = IRepairable.RepairStatus;

public class CaveHole : RepairableObject
{
    /// <summary>
    /// Shared by all holes, and it stays on the previous hole when no prowl area contains the
    /// queried point.
    /// </summary>
    public static CaveHole closestToLastSound;
    public bool IsClogged;
    public BoxCollider2D prowlArea;
    public bool PlayerIsInArea;
    public GameObject MonsterEntrancePos;
    public SpriteRenderer SpriteRenderer;

    public override void Awake()
    {
        base.Awake();
        prowlArea = GetComponent<BoxCollider2D>();
        SpriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
    }

    #region Monster Prowl
    private void OnTriggerEnter2D(Collider2D col)
    {
        if (col.CompareTag("Player"))
            PlayerIsInArea = true;
    }

    private void OnTriggerExit2D(Collider2D col)
    {
        if (col.CompareTag("Player"))
            PlayerIsInArea = false;
    }
    #endregion

    public override bool AllowDoubleInteraction()
    {
        return true;
    }

    public override void OnRepair()
    {
        if (status == RepairStatus.BROKEN)
            ClogHole();
        else
            UnclogHole();
        // This is set after the call, so a clog that returns early for missing items leaves
        // IsClogged false.
        IsClogged = status == RepairStatus.WORKING;
    }

    /// <summary>
    /// The hole is left unchanged unless the player holds the full quantity of every needed item.
    /// </summary>
    public void ClogHole()
    {
        foreach(ItemQuantityCombo combo in items)
            if(GameManager.Instance.PlayerInventory.CheckInventoryForItem(combo.item) < combo.quantity)
                return;
        foreach (ItemQuantityCombo combo in items)
            GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(combo.item, combo.quantity, false);
        //Open the Window
        IRepairable.ShowWindow(interactable == null ? transform : interactable.transform, ref items, status, false);
        animator.SetBool("Repaired", true);
        status = RepairStatus.WORKING;
        // The interaction button is re-enabled only on holes that also carry an AIUsable.
        if (GetComponent<AIUsable>() != null)
            interactable.InteractionButton.SetActive(true);
    }

    public void UnclogHole()
    {
        //Open the Window
        IRepairable.ShowWindow(interactable == null ? transform : interactable.transform, ref items, status, true);

        // Unclogging refunds the full item list without any inventory check.
        foreach (ItemQuantityCombo combo in items)
            GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(combo.item, combo.quantity);
        animator.SetBool("Repaired", false);
        status = RepairStatus.BROKEN;
        if (GetComponent<AIUsable>() != null)
            GetComponentInChildren<Interactable>().InteractionButton.SetActive(false);
    }

    public static void GetAppropriateHole(Vector3 fromPos)
    {
        //Get the prowl area collider at the cave bell position
        Collider2D collider = Physics2D.OverlapPoint(fromPos, LayerMask.GetMask("ProwlArea"));
        if (collider == null)
            return;
        //If it is a trigger of a hole, set closestToLastSound = that hole
        CaveHole cave = collider.GetComponent<CaveHole>();
        if (cave == null)
            return;
        closestToLastSound = cave;
    }

    public override void ApplyData(string s)
    {
        base.ApplyData(s);
        IsClogged = status == RepairStatus.WORKING;
    }
}
