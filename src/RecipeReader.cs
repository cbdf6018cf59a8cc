/*
 * Displays a recipe item in a popup window. ShowRecipe marks the recipe as discovered, fills in
 * the title and hint, then places one ingredient image over each matching crafting slot and gives
 * that slot a neutral colour. Disabling the window restores the colours of all slots. Opening and
 * closing scale the window from its centre, and the close button receives focus on the first
 * frame.
 */
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RecipeReader : SimpleUIWindow
{
    [SerializeField] private Image itemImage;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI hintText;

    [SerializeField] private Transform slotsParent;
    [SerializeField] private Transform itemsParent;

    [SerializeField] private Button closeButton;

    private RectTransform rect;

    public void ShowRecipe(Item recipeItem)
    {
        itemImage.sprite = recipeItem.artwork;

        recipeItem.Discovered = true;
        titleText.text = recipeItem.objectName;
        hintText.text = DialogueManager.GetLocalizedText("Recipe_Hint_Text");

        // Ingredient images from the previous recipe are removed.
        foreach (Transform t in itemsParent) {
            Destroy(t.gameObject);
        }

        // Ingredient index i maps to slot child i, so slotsParent needs at least as many children
        // as the recipe has entries. Null entries leave their slot empty and uncoloured.
        for(int i = 0; i < recipeItem.recipeToAssemble.Length; i++)
        {
            Item item = recipeItem.recipeToAssemble[i];

            if(item == null)
                continue;

            Transform slot = slotsParent.GetChild(i);

            GameObject newItemImage = new(item.name);
            RectTransform newItemImageRectTransform = newItemImage.AddComponent<RectTransform>();

            newItemImageRectTransform.SetParent(itemsParent);

            newItemImageRectTransform.localScale = Vector3.one;
            // The image is anchored and pivoted top-left and copies the slot's position and size,
            // so it lines up with slots that use the same top-left anchoring.
            newItemImageRectTransform.pivot = newItemImageRectTransform.anchorMax = newItemImageRectTransform.anchorMin = new Vector2(0, 1);

            newItemImageRectTransform.anchoredPosition = (slot.transform as RectTransform).anchoredPosition;
            newItemImageRectTransform.sizeDelta = (slot.transform as RectTransform).sizeDelta;

            Image image = newItemImageRectTransform.gameObject.AddComponent<Image>();
            image.sprite = item.artwork;

            slot.GetComponent<StorageSlot>().SetNeutralSlotColor();
        }

        OpenUI();
    }

    protected override void OnDisable()
    {
        // All slots are reset here, including ones that ShowRecipe did not touch.
        StorageSlot[] components = slotsParent.GetComponentsInChildren<StorageSlot>();
        foreach (StorageSlot c in components) {
            c.ResetSlotColor();
        }
        base.OnDisable();
    }

    public override bool PerformSetupAfterAnimation()
    {
        return true;
    }

    public override void FirstFrameSetup()
    {
        base.FirstFrameSetup();
        // Focusing the close button gives controller input a target once the window is set up.
        EventSystem.current.SetSelectedGameObject(closeButton.gameObject);
    }

    protected override void OpenAnimation()
    {
        ScaleFromCenter(transform as RectTransform, true);
    }

    protected override void CloseAnimation()
    {
        ScaleFromCenter(transform as RectTransform, false);
    }
}
