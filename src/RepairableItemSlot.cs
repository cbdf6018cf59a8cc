/*
 * Fills one row of the repair window with an item's name, artwork and a quantity text that depends
 * on the repair status.
 */
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RepairableItemSlot : MonoBehaviour
{

    [SerializeField] private TextMeshProUGUI itemName;
    [SerializeField] private Image itemImage;
    [SerializeField] private TextMeshProUGUI quantityText;

    public void SetSlot(ItemQuantityCombo item, IRepairable.RepairStatus status)
    {
        itemName.text = item.item.objectName;
        itemImage.sprite = item.item.artwork;

        // For WORKING, the row shows the quantity with a plus sign and returns early, so the text
        // colour is left as it was.
        if(status == IRepairable.RepairStatus.WORKING)
        {
            quantityText.text = "+ " + item.quantity;
            return;
        }

        // Otherwise the row shows owned over required, in red when short. For example, owning 2 of
        // 5 shows "2/5" in red.
        int currentQuantity = GameManager.Instance.PlayerInventory.CheckInventoryForItem(item.item);

        quantityText.color = ((currentQuantity - item.quantity >= 0) ? Color.white : Color.red);
        quantityText.text = (currentQuantity).ToString() + "/" + item.quantity;

    }

}
