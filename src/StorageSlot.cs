/*
 * Draws one cell of a storage grid. It picks a border sprite and size from the cell's grid
 * position, tints the cell by the quality of the item in its linked slot, and hands the held item
 * to the cell when the pointer enters it. While enabled, it is subscribed to
 * StorageUI.OnItemMovement, so its tint refreshes after item moves.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics.CodeAnalysis;
using UnityEngine.EventSystems;

public class StorageSlot : MonoBehaviour, IPointerEnterHandler {

    [DisallowNull]
    public ItemSlot Slot;

    /// <summary>
    /// Pin slots are tinted for any item; other slots only for durability-centric items.
    /// </summary>
    [SerializeField] private bool isPinSlot = false;

    private Image slotBackground;

    public static StorageSlot LastSlotMouseEntered;

    private void OnEnable() {
        slotBackground = GetComponent<Image>();
        StorageUI.OnItemMovement += UpdateSlotColor;
    }

    private void Start() {
        UpdateSlotColor();
    }


    public void SetSlotImage(Vector2 gridSize, int slotSize) {
        StorageUI storageUI = UIManager.Instance.StorageUI;
        Sprite newImage = storageUI.defaultSlotBackground;

        // border slots
        bool bottomRow = (int)Slot.gridPos.y == (int)gridSize.y - 1;
        bool rightColumn = (int)Slot.gridPos.x == (int)gridSize.x - 1;
        // Example: in a 4x3 grid, the slot at (3,2) is in both the last column and the bottom row,
        // so it gets the all-borders sprite and grows by 2 in each direction.
        if (bottomRow && rightColumn) {
            newImage = storageUI.allBordersSlotBackground;
        } else if (bottomRow) {
            newImage = storageUI.bottomBorderSlotBackground;
        } else if (rightColumn) {
            newImage = storageUI.rightBorderSlotBackground;
        }

        (transform as RectTransform).sizeDelta = new Vector2(rightColumn ? slotSize + 2 : slotSize, bottomRow ? slotSize + 2 : slotSize);

        // This method can run before OnEnable has cached the Image, so fetch it here if needed.
        if (slotBackground == null) {
            slotBackground = GetComponent<Image>();
        }

        slotBackground.sprite = newImage;
    }

    

    private void OnDisable() {
        // Unsubscribing keeps disabled slots from being recoloured on later item moves.
        StorageUI.OnItemMovement -= UpdateSlotColor;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        if (StorageUI.ItemHeld != null && !AssemblyStationUI.FillingGrid) {
            StorageUI.MoveItemHeld(this);
        }
    }

    /// <summary>
    /// Resets to the default color first so an empty slot does not keep an earlier tint; quality 0
    /// is normal, below 0 is bad and above 0 is good.
    /// </summary>
    public void UpdateSlotColor() {

        slotBackground.color = UIManager.Instance.StorageUI.defaultSlotColor;

        if (Slot.LinkedItem == null || Slot.LinkedItem.itemSO == null || (!isPinSlot && !Slot.LinkedItem.itemSO.IsDurabilityCentric())) {
            return;
        }

        if (Slot.LinkedItem.qualityIndex == 0) {
            slotBackground.color = UIManager.Instance.StorageUI.normalQualitySlotColor;
        }
        else {
            Color backgroundColor = Slot.LinkedItem.qualityIndex < 0 ? UIManager.Instance.StorageUI.badQualitySlotColor : UIManager.Instance.StorageUI.goodQualitySlotColor;
            slotBackground.color = backgroundColor;
        }
    }

    public void SetNeutralSlotColor() {
        if (slotBackground == null) {
            slotBackground = GetComponent<Image>();
        }

        slotBackground.color = UIManager.Instance.StorageUI.normalQualitySlotColor;
    }

    public void ResetSlotColor() {
        if (slotBackground == null) {
            slotBackground = GetComponent<Image>();
        }

        slotBackground.color = UIManager.Instance.StorageUI.defaultSlotColor;
    }
}
