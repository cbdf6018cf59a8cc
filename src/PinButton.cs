/*
 * One pinned-recipe card on the HUD. SetPin shows an item's name and assembly grid, and LateUpdate
 * keeps the card navigable and selectable only while the assembly station UI is open. Pressing the
 * card auto-fills that station's grid with the item, or unpins the item when no assembly station
 * is open. Pointer hover is mirrored into HUDManager.HoveringHUDElement.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;

public class PinButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    TextMeshProUGUI itemName;
    [SerializeField]
    Transform gridSlotParent;
    [SerializeField]
    Transform gridImageParent;

    [Space]
    [SerializeField]
    Image pinBackground;
    [SerializeField]
    Sprite pinBackgroundSelected;
    [SerializeField]
    Image gridBackground;
    [SerializeField]
    Sprite gridUnselected;
    [SerializeField]
    Sprite gridSelected;

    Item lastItem;

    Button button;
    bool pointerIn;

    string lastLanguage;
    
    void Awake()
    {
        button = GetComponent<Button>();
        pointerIn = false;
    }

    void OnDisable()
    {
        // Clears the shared hover flag only if this card set it, so disabling a card the pointer
        // was not over leaves another element's hover intact.
        if (pointerIn) HUDManager.HoveringHUDElement = false; 
        pointerIn = false;
    }

    public void SetPin(Item item)
    {
        // For the same item as last time the grid is not rebuilt, which avoids replaying the
        // fade-in each time the manager calls this.
        if (lastItem == item) return;

        lastItem = item;

        itemName.text = item.objectName;

        for (int i = 0; i < item.recipeToAssemble.Length; i++)
        {
            StorageSlot slot = gridSlotParent.GetChild(i).GetComponent<StorageSlot>();
            Image img = gridImageParent.GetChild(i).GetComponent<Image>();

            img.color = new Color(1, 1, 1, 0);

            Item it = item.recipeToAssemble[i];

            if (it != null)
            {
                img.sprite = it.artwork;
                img.DOFade(1, 0.125f);
                // Filled cells also link a new ItemObject for the ingredient; empty ones unlink
                // and reset their colour.
                slot.Slot.LinkedItem = new ItemObject(it);

                slot.SetNeutralSlotColor();
            }
            else
            {
                slot.Slot.LinkedItem = null;
                slot.ResetSlotColor();
            }
        }
    }

    void LateUpdate()
    {
        if (lastLanguage != Localization.Language && lastItem != null) itemName.text = lastItem.objectName;

        // Keyboard or gamepad navigation reaches the card only while the active station UI is
        // exactly an AssemblyStationUI; otherwise navigation is None.
        bool craftingNow = UIManager.Instance.CraftingUI.ActiveStationUI != null && UIManager.Instance.CraftingUI.ActiveStationUI.GetType() == typeof(AssemblyStationUI);

        if (craftingNow)
        {
            if (button.navigation.mode != Navigation.Mode.Automatic)
            {
                button.navigation = new Navigation { mode = Navigation.Mode.Automatic };
            }
        }
        if (!craftingNow)
        {
            if (button.navigation.mode != Navigation.Mode.None)
            {
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }
        }

        gridBackground.sprite = pointerIn || EventSystem.current.currentSelectedGameObject == gameObject ? gridSelected : gridUnselected;
        // Outside assembly crafting, a selection that lands on the card is cleared at once.
        if (EventSystem.current.currentSelectedGameObject == gameObject && !craftingNow) EventSystem.current.SetSelectedGameObject(null);
    }

    public void HandleButtonPress()
    {
        if (UIManager.Instance.CraftingUI.ActiveStationUI != null && UIManager.Instance.CraftingUI.ActiveStationUI.GetType() == typeof(AssemblyStationUI))
        {
            if (UIManager.Instance.CraftingUI.FireReveal.gameObject.activeInHierarchy) return;

            AssemblyStationUI assemblyStationUI = UIManager.Instance.CraftingUI.ActiveStationUI as AssemblyStationUI;

            if (assemblyStationUI.IsPuttingItemTogether) return;
            // The fill coroutine runs on UIManager, so it keeps going even if this card is
            // disabled.
            UIManager.Instance.StartCoroutine(assemblyStationUI.AutomaticallyFillGrid(lastItem));
            return;
        }

        // Outside the assembly station, a press unpins this card's item.
        if (RecipePinsManager.ItemsPinned.Contains(lastItem)) RecipePinsManager.ItemsPinned.Remove(lastItem);

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        HUDManager.HoveringHUDElement = pointerIn = true;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        HUDManager.HoveringHUDElement = pointerIn = false;
    }
}
