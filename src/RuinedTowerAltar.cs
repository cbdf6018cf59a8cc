/*
 * Altar that takes an item only during its open hours and, once solved, gives one of each
 * donation. Confirming first checks room for every donation and shows an inventory-full window if
 * any lacks space. A solve outside init adds them.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

public class RuinedTowerAltar : ItemRecipient
{
    [SerializeField] private Item[] donations;
    [SerializeField][Range(0f, 24f)] private float openHour;
    [SerializeField][Range(0f, 24f)] private float closeHour;

    private Interactable interactable;

    public override void Start()
    {
        base.Start();
        interactable = GetComponentInChildren<Interactable>();
    }

    private void LateUpdate()
    {
        // The window wraps past midnight: with openHour 20 and closeHour 6, hours 22 and 3 count
        // as open and 12 as closed.
        bool isOpened = TimeManager.Instance.TimeOfDay >= openHour || TimeManager.Instance.TimeOfDay <= closeHour;
        animator.SetBool("Closed", !isOpened || itemContained != null);

        if (Solved)
        {
            interactable.gameObject.SetActive(false);
            return;
        }
        // While an item sits on the altar, the interactable keeps its current state whatever the
        // hour.
        if (itemContained == null)
        {
            interactable.gameObject.SetActive(isOpened);
        }
    }

    public override void OnConfirm(ItemObject withItem)
    {
        foreach (var item in donations)
        {
            // Room is checked one donation at a time, for a single unit each.
            if (!GameManager.Instance.PlayerInventory.CheckInventoryForSpace(item, 1))
            {
                UIManager.Instance.ShowModalWindow(ModalWindow.Layout.Vertical, "", null, DialogueManager.GetLocalizedText("Inventory_Full_Text"), new UnityEvent[] { }, new string[] { });
                return;
            }
        }

        base.OnConfirm(withItem);
    }

    /// <summary>
    /// fromInit is a flag to avoid rewarding the items after the puzzle has already been solved
    /// EG: when save data is loaded
    /// </summary>
    /// <param name="fromInit"></param>
    protected override void CheckSolution(bool fromInit = false)
    {
        // Rewards follow only when fromInit is false, so a solve restored on load gives nothing.
        base.CheckSolution(false);

        if (Solved && !fromInit)
        {
            foreach (var item in donations)
            {
                GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(item, 1);
            }
        }
    }
}
