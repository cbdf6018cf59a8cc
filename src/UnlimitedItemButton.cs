/*
 * A list entry for one stack in unlimited storage. It shows the linked item's artwork, its name
 * with "(xN)" when the stack holds more than one, and its price. On selection it updates the
 * enclosing storage's info plate, or otherwise the player inventory's. A click runs the storage
 * UI's main interaction unless a modal or help window is current.
 */
using DG.Tweening;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UnlimitedItemButton : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerClickHandler
{
    public ItemObject LinkedItem { get; private set; }

    [SerializeField] TextMeshProUGUI itemName;
    [SerializeField] Image itemImage;
    [SerializeField] TextMeshProUGUI coins;

    public void SetButton(ItemObject item)
    {
        LinkedItem = item;
        UpdateButton();
    }

    public void UpdateButton()
    {
        // Callers run this after every quantity change, so a stack at zero or below removes its
        // own button here. Destroy takes effect at the end of the frame.
        if (LinkedItem.stackQuantity <= 0) { Destroy(gameObject); return; }

        itemImage.sprite = LinkedItem.itemSO.artwork;

        itemName.text = LinkedItem.itemSO.objectName;
        if (LinkedItem.stackQuantity > 1)
        {
            itemName.text += " (x" + LinkedItem.stackQuantity.ToString() + ")";
        }
        coins.text = LinkedItem.itemSO.GetPrice(LinkedItem.enchanted) + "";
    }


    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hovering selects the button, so mouse and controller both go through OnSelect.
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public void OnSelect(BaseEventData eventData)
    {
        // The highlight sound plays only after the current window reports its setup done.
        if (UIManager.Instance.CurrentWindow.PerformedSetup())
            RuntimeManager.PlayOneShot("event:/UI/Inventory/Bag and Chest/Item Button Highlighting");

        // OnDeselect clears this reference only while it still points to this button.
        InfoDetailsWindow.LastSelectedItemButton = gameObject;

        // Update Info Plate
        StorageUI.LastStorage = GetComponentInParent<StorageManager>();

        if (StorageUI.LastStorage != null && StorageUI.LastStorage.LinkedInfoPlate != null)
        {
            StorageUI.LastStorage.LinkedInfoPlate.UpdateInfoPlate(LinkedItem);
        }
        else if (UIManager.Instance.StorageUI.PlayerInventory.gameObject.activeInHierarchy)
        {
            UIManager.Instance.StorageUI.PlayerInventory.LinkedInfoPlate.UpdateInfoPlate(LinkedItem);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (InfoDetailsWindow.LastSelectedItemButton == gameObject)
            InfoDetailsWindow.LastSelectedItemButton = null;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (UIManager.Instance.CurrentWindow.GetType() == typeof(ModalWindow) ||
            UIManager.Instance.CurrentWindow.GetType() == typeof(HelpWindow)) { return; }

        UIManager.Instance.StorageUI.MainInteraction(true);
    }
}
