/*
 * Lets the player choose active order quests for the apprentice to craft, and shows the combined
 * materials they need. OpenUI spawns a row for each qualifying quest and starts with no orders
 * chosen. Each row's toggle calls AddOrderToTaskList, which rebuilds the resource list from
 * scratch. StartWorking consumes the materials, queues the crafts and closes the window. Order
 * quests carry the item name in label 1 and the quantity in label 2.
 */
using System.Collections.Generic;
using PixelCrushers.QuestMachine;
using TMPro;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BlacksmithApprenticeUI : SimpleUIWindow
{
    [SerializeField] private TextMeshProUGUI listTitle;
    [SerializeField] private TextMeshProUGUI detailsTitle;
    [SerializeField] private TextMeshProUGUI subtitleText;
    [SerializeField] private TextMeshProUGUI noOrdersText;
    [SerializeField] private TextMeshProUGUI startOrdersText;

    [Space]
    [SerializeField] private Transform ordersList;
    [SerializeField] private GameObject buttonTemplate;

    [Space]
    [SerializeField] private Transform resourcesParent;
    [SerializeField] private GameObject resourceSlotTemplate;

    /// <summary>
    /// The orders the player has ticked; rebuilt empty on every open.
    /// </summary>
    private List<Quest> ordersSelected;
    /// <summary>
    /// Total units of each material across all chosen orders, recomputed on each change and read by
    /// StartWorking.
    /// </summary>
    private Dictionary<Item, int> resourcesRequired;

    /// <summary>
    /// Raised by StartWorking when the player lacks materials.
    /// </summary>
    public delegate void TriedToStartApprentice();
    public static event TriedToStartApprentice OnTriedToStartApprentice;

    public override void OpenUI()
    {
        listTitle.text = DialogueManager.GetLocalizedText("Apprentice_UI_List_Title_Text");
        detailsTitle.text = DialogueManager.GetLocalizedText("Apprentice_UI_Details_Title_Text");
        subtitleText.text = DialogueManager.GetLocalizedText("Apprentice_UI_Subtitle_Text");
        noOrdersText.text = DialogueManager.GetLocalizedText("Apprentice_UI_Instructions_Text");
        startOrdersText.text = DialogueManager.GetLocalizedText("Apprentice_UI_Start_Button_Text");

        base.OpenUI();

        ordersSelected = new List<Quest>();
        foreach (Quest order in PlayerController.Instance.QuestJournal.questList)
        {
            if (order.GetState() == QuestState.Active)
            {
                // Quests with fewer than three labels, or a null first label, are not treated as
                // orders.
                if (order.labels.Count < 3 || order.labels[0] == null)
                    continue;

                GameObject go = Instantiate(buttonTemplate, ordersList);
                go.transform.localScale = Vector3.one;

                go.GetComponent<BlacksmithApprenticeButton>().Set(order);
            }
        }

        RefreshRequiredResources();
    }

    public override bool PerformSetupAfterAnimation()
    {
        return true;
    }

    public override void FirstFrameSetup()
    {
        base.FirstFrameSetup();

        // Focus starts on the first order row when there is one.
        if (ordersList.childCount > 0)
            EventSystem.current.SetSelectedGameObject(ordersList.GetChild(0).gameObject);
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Spawned rows are destroyed on disable, so the next open does not stack duplicates on top
        // of them.
        foreach (Transform child in ordersList)
            Destroy(child.gameObject);

        foreach (Transform child in resourcesParent)
            Destroy(child.gameObject);
    }

    protected override void OpenAnimation()
    {
        VerticalSlideDown(transform as RectTransform, true);
    }

    protected override void CloseAnimation()
    {
        VerticalSlideUp(transform as RectTransform, false);
    }

    private void RefreshRequiredResources()
    {
        foreach (Transform child in resourcesParent)
            Destroy(child.gameObject);

        resourcesRequired = new Dictionary<Item, int>();
        foreach (Quest order in ordersSelected)
        {
            Item itemToCraft = PlayerInventoryManager.GetItemFromName(order.labels[1].value);
            // Example: an order for 3 of an item whose recipe takes 2 of a material adds 6; a
            // second order needing 4 of the same material brings the total to 10. int.Parse throws
            // if label 2 is not a whole number.
            int quantityToCraft = int.Parse(order.labels[2].value);

            foreach (KeyValuePair<Item, int> recipe in BlacksmithManager.GetResourcesRequired(itemToCraft))
            {
                if (resourcesRequired.ContainsKey(recipe.Key))
                    resourcesRequired[recipe.Key] += recipe.Value * quantityToCraft;
                else
                    resourcesRequired.Add(recipe.Key, recipe.Value * quantityToCraft);
            }
        }

        foreach (KeyValuePair<Item, int> recipe in resourcesRequired)
        {
            GameObject go = Instantiate(resourceSlotTemplate, resourcesParent);
            // Each slot shows the needed total against what the player currently holds.
            int playerQuantity = GameManager.Instance.PlayerInventory.CheckInventoryForItem(recipe.Key);
            go.GetComponent<ItemNeededSlot>().SetSlot(playerQuantity, recipe.Key, recipe.Value);
        }

        // The instructions text shows while no order is selected.
        noOrdersText.gameObject.SetActive(ordersSelected == null || ordersSelected.Count == 0);
    }

    public void AddOrderToTaskList(Quest order, bool add)
    {
        // Adding an order already present, or removing one not present, changes nothing, but the
        // list is refreshed either way.
        if (!add && ordersSelected.Contains(order))
        {
            ordersSelected.Remove(order);
        }
        else if (add && !ordersSelected.Contains(order))
        {
            ordersSelected.Add(order);
        }

        RefreshRequiredResources();
    }

    public void StartWorking()
    {
        // Every material is checked before any is removed, so a shortfall consumes nothing and
        // only raises OnTriedToStartApprentice.
        foreach(KeyValuePair<Item, int> recipe in resourcesRequired)
        {
            if (GameManager.Instance.PlayerInventory.CheckInventoryForItem(recipe.Key) < recipe.Value)
            {
                OnTriedToStartApprentice?.Invoke();
                return;
            }
        }

        foreach (KeyValuePair<Item, int> recipe in resourcesRequired)
            GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(recipe.Key, recipe.Value);

        // Each chosen order queues its item and quantity with the apprentice, read again from the
        // quest labels.
        foreach (Quest order in ordersSelected)
        {
            Item itemToCraft = PlayerInventoryManager.GetItemFromName(order.labels[1].value);
            int quantityToCraft = int.Parse(order.labels[2].value);

            BlacksmithApprentice.AddItemToQueue(itemToCraft, quantityToCraft);
        }

        CloseUI();
    }
}
