/*
 * Runs the smelter in the world. Interacting collects finished output; otherwise it returns any
 * loaded input to the player and opens the smelter crafting UI at the forge level of a sibling
 * minigame. Smelter contents live in shared BlacksmithManager state, which this object reads and
 * clears. A floating panel shows either the in-progress input and output or the completed output.
 * The panel is refreshed when the object is enabled, when the manager raises its started event and
 * after each grab, while a fill bar follows conversion progress every frame.
 */
using DG.Tweening;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SmelterFire : MonoBehaviour, IUsable
{
    public EventReference startInteractionSFX;

    [Header("World UI")]
    [SerializeField] private GameObject inProgress;
    [SerializeField] private Image itemInImage;
    [SerializeField] private Image itemOutImage;
    [SerializeField] private TextMeshProUGUI itemInQuantityText;
    [SerializeField] private TextMeshProUGUI itemOutQuantityText;

    [Space]
    [SerializeField] private GameObject complete;
    [SerializeField] private Image itemCompleteImage;
    [SerializeField] private TextMeshProUGUI itemCompleteQuantityText;

    [Space]
    [SerializeField] private Image progressBarFill;

    private Minigame smelterLever;

    public void OnInteract()
    {
        // Interaction is ignored while any crafting station UI is already open.
        if (UIManager.Instance.CraftingUI.ActiveStationUI != null) { return; }

        bool smelterFull = BlacksmithManager.ItemInSmelter != null && BlacksmithManager.ItemInSmelter.stackQuantity > 0;
        // Here output counts as produced even while input remains, and output is handled before
        // input.
        bool smelterProduced = BlacksmithManager.ItemOutSmelter != null && BlacksmithManager.ItemOutSmelter.stackQuantity > 0;
        if (smelterLever == null)
        {
            // The lever is looked up once from the parent's children, and its ForgeLevel sets the
            // tier of the UI opened below.
            smelterLever = transform.parent.GetComponentInChildren<Minigame>();
        }

        if (smelterProduced)
        {
            GrabContentOut();
            return;
        }
        else if(smelterFull)
        {
            // Loaded input is handed back before the UI reopens. If the inventory lacks room, the
            // UI stays closed and the smelter keeps its contents.
            if(!GrabContentIn()) { return; }
        }

        // Any running smelting sequence is stopped before the UI opens.
        BlacksmithManager.SmeltingSequence?.Kill();
        if (!startInteractionSFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(startInteractionSFX, gameObject);
        }
        CraftingStationUI smelterUI = UIManager.Instance.CraftingUI.transform.Find("Smelter").GetComponent<CraftingStationUI>();
        smelterUI.OpenUI(smelterLever.ForgeLevel);
    }

    private bool GrabContentIn()
    {
        // Nothing is added unless this check finds room for the whole stack.
        if (!GameManager.Instance.PlayerInventory.CheckInventoryForSpace(
            BlacksmithManager.ItemInSmelter.itemSO, BlacksmithManager.ItemInSmelter.stackQuantity))
        {
            string alert = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Inventory_Full_Error_Text");
            WorldUIManager.Instance.AddAlertToShow(alert, null, Alert.AlertType.ERROR);
            return false;
        }

        GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(BlacksmithManager.ItemInSmelter.itemSO, BlacksmithManager.ItemInSmelter.stackQuantity);

        // Both slots are cleared, so any pending output is dropped along with the returned input.
        BlacksmithManager.ItemInSmelter = null;
        BlacksmithManager.ItemOutSmelter = null;
        SetContainerUI();
        return true;
    }

    private void GrabContentOut()
    {
        if (!GameManager.Instance.PlayerInventory.CheckInventoryForSpace(
        BlacksmithManager.ItemOutSmelter.itemSO, BlacksmithManager.ItemOutSmelter.stackQuantity))
        {
            string alert = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Inventory_Full_Error_Text");
            WorldUIManager.Instance.AddAlertToShow(alert, null, Alert.AlertType.ERROR);
            return;
        }

        GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(BlacksmithManager.ItemOutSmelter.itemSO, BlacksmithManager.ItemOutSmelter.stackQuantity);

        // Achievements match a substring of the lowercased asset name, so any name containing
        // "damascus_ingot" counts.
        string itemName = BlacksmithManager.ItemOutSmelter.itemSO.name.ToLower();
        if(itemName.Contains("damascus_ingot")) { GameManager.Instance.TriggerAchievement("ACH_KNOWLEDGE_DAMASCUS"); }
        else if(itemName.Contains("glass_ingot")) { GameManager.Instance.TriggerAchievement("ACH_KNOWLEDGE_GLASS"); }

        // The quantity is zeroed rather than the slot being nulled; every check here treats a
        // quantity of 0 as empty.
        BlacksmithManager.ItemOutSmelter.stackQuantity = 0;
        SetContainerUI();
    }

    private void OnEnable()
    {
        // This is paired with the unsubscribe in OnDisable, so a disabled smelter is not refreshed
        // by manager events.
        BlacksmithManager.OnStartedSmelter += SetContainerUI;

        SetContainerUI();
    }

    private void OnDisable()
    {
        BlacksmithManager.OnStartedSmelter -= SetContainerUI;
    }

    private void LateUpdate()
    {
        // ConversionPercentage is used directly as the 0 to 1 image fill.
        progressBarFill.fillAmount = BlacksmithManager.ConversionPercentage;
    }

    public void SetContainerUI()
    {
        bool smelterFull = BlacksmithManager.ItemInSmelter != null && BlacksmithManager.ItemInSmelter.stackQuantity > 0;
        // Produced requires empty input, so the two panels are never active together; when neither
        // state holds, both are hidden.
        bool smelterProduced = (BlacksmithManager.ItemInSmelter == null || BlacksmithManager.ItemInSmelter.stackQuantity <= 0)
            && BlacksmithManager.ItemOutSmelter != null && BlacksmithManager.ItemOutSmelter.stackQuantity > 0;

        inProgress.SetActive(smelterFull && !smelterProduced);
        complete.SetActive(smelterProduced);

        if (smelterFull)
        {
            itemInImage.sprite = BlacksmithManager.ItemInSmelter.itemSO.artwork;
            itemInQuantityText.text = BlacksmithManager.ItemInSmelter.stackQuantity.ToString();

            itemOutImage.sprite = BlacksmithManager.ItemOutSmelter.itemSO.artwork;
            itemOutQuantityText.text = BlacksmithManager.ItemOutSmelter.stackQuantity.ToString();
        }
        else if (smelterProduced)
        {
            itemCompleteImage.sprite = BlacksmithManager.ItemOutSmelter.itemSO.artwork;
            itemCompleteQuantityText.text = BlacksmithManager.ItemOutSmelter.stackQuantity.ToString();
        }
    }

    public void OnConfirm(ItemObject withItem = null)
    {
    }

    public void OnCancel()
    {
    }

    public bool IsInteractable()
    {
        return true;
    }
}
