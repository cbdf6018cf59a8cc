/*
 * Runs the collector window, where the player donates eligible items from their inventory and
 * claims rewards that unlock in steps of ten donations. OpenUI prepares the player inventory. It
 * then rebuilds the grid of donation showcases over several frames through StaggeredSetting, and
 * refreshes the bar and reward buttons in SetRewardBar. Donations go from MainInteraction into the
 * OnDonate coroutine, which flags the item, raises the shared ItemsDonated count and redraws the
 * bar. Progress lives in static fields shared by every instance, and CloseUI saves the collector
 * data through the player inventory.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using PixelCrushers.DialogueSystem;
using FMODUnity;

public class CollectorUI : SimpleUIWindow
{
    /// <summary>
    /// Count of donated valid items. StaggeredSetting recomputes it from the showcase grid and
    /// OnDonate increments it.
    /// </summary>
    public static int ItemsDonated;
    public static int TotalRewardsPicked;
    /// <summary>
    /// Indexes of claimed rewards. SetRewardBar compares them against each reward button's sibling
    /// index minus two.
    /// </summary>
    public static List<int> RewardsPicked = new List<int>();
    /// <summary>
    /// Donatable items in ascending itemLevel order. OnEnable fills it when it is null or empty,
    /// and it drives both the showcase grid and the reward thresholds.
    /// </summary>
    public static List<Item> ValidItems = new List<Item>();

    [SerializeField]
    private EventReference OnHighlightSFX;
    [SerializeField]
    private EventReference OnDonateSFX;
    [SerializeField]
    private EventReference OnPickUpRewardSFX;

    [Header("Collector UI")]

    [SerializeField]
    private TextMeshProUGUI windowTitle;
    [SerializeField]
    private TextMeshProUGUI itemsCountText;
    [SerializeField]
    private TextMeshProUGUI descriptionText;

    [Space]
    [SerializeField]
    private ScrollRect itemsDonationScrollView;
    [SerializeField]
    private GameObject itemButtonTemplate;
    [SerializeField]
    private Transform donationLeftBoundary;
    [SerializeField]
    private Transform donationRightBoundary;

    [Space]
    [SerializeField]
    private Image rewardBarFill;

    [SerializeField]
    private ScrollRect rewardButtonView;
    [SerializeField]
    private Transform rewardLeftBoundary;
    [SerializeField]
    private Transform rewardRightBoundary;

    [Space]
    [SerializeField]
    private GameObject collectorInstructions;
    [SerializeField]
    private GameObject collectorInstructionsDonate;
    [SerializeField]
    private TextMeshProUGUI collectorInstructionTextA;
    [SerializeField]
    private TextMeshProUGUI collectorInstructionTextB;

    Coroutine itemSetterCoroutine;
    RewardButton[] rewardButtons;
    /// <summary>
    /// Maps each valid item to its showcase, so reopening the window reuses buttons instead of
    /// instantiating new ones, and OnDonate can find the showcase for a donated item.
    /// </summary>
    Dictionary<Item, SimpleItemShowcase> buttonsShown;

    /// <summary>
    /// Last selection handled by LateUpdate, so the sound and instructions change only when the
    /// selection moves.
    /// </summary>
    GameObject lastObjectSelected;

    /// <summary>
    /// Showcases of donated items, rebuilt by StaggeredSetting and appended by OnDonate.
    /// SortUnlockedFirst reorders the grid from this list.
    /// </summary>
    List<SimpleItemShowcase> unlockedButtons;

    public override void OpenUI()
    {
        // Get list of PLAYER ITEMS
        UIManager.Instance.StorageUI.PlayerInventory.Init();
        UIManager.Instance.StorageUI.PlayerInventory.gameObject.SetActive(true);
        UIManager.Instance.StorageUI.InventoryDarkBackground.DOFade(1f, 0.5f);

        base.OpenUI();

        // Update Player Items
        foreach (Transform item in UIManager.Instance.StorageUI.PlayerInventory.buttonParent)
        {
            ItemButton itemButton = item.GetComponent<ItemButton>();
            if (itemButton == null) continue;

            itemButton.UpdateButton();
        }

        // Gets reward buttons
        if (rewardButtons == null || rewardButtons.Length == 0)
            rewardButtons = rewardButtonView.content.GetComponentsInChildren<RewardButton>();

        // StartCoroutine runs StaggeredSetting up to its first yield at once. ItemsDonated is only
        // rewritten after the loop ends, so SetRewardBar below sees the new count in this call
        // only when there are 30 or fewer valid items.
        SetItemsDonated();

        windowTitle.text = DialogueManager.GetLocalizedText("Collector_UI_Title");

        SetRewardBar();
    }

    public override void CloseUI()
    {
        UIManager.Instance.StorageUI.PlayerInventory.CloseStorage();
        UIManager.Instance.StorageUI.InventoryDarkBackground.DOFade(0f, 0.5f);
        base.CloseUI();

        // Collector progress is saved after the window has closed.
        GameManager.Instance.PlayerInventory.SaveCollectorData();
    }

    protected override void OnEnable()
    {
        // The valid list is built once and reused, unless it is empty.
        if (ValidItems == null || ValidItems.Count == 0)
            SetValidItems();
        // Show instructions
        collectorInstructions.SetActive(true);

        collectorInstructionTextB.text = DialogueManager.GetLocalizedText("Collector_UI_Switch_Instruction");

        base.OnEnable();
    }

    /// <summary>
    /// Rebuilds ValidItems from the blacksmith item database. It keeps items that pass
    /// CheckValidItemSO and sorts them by itemLevel ascending. OrderBy is stable, so items of equal
    /// level keep database order.
    /// </summary>
    public static void SetValidItems()
    {
        ValidItems = new List<Item>();
        ValidItems = BlacksmithManager.ItemsDatabase.Items
                        .Where(item => CheckValidItemSO(item))
                        .ToList().OrderBy(x => x.itemLevel).ToList();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        collectorInstructions.SetActive(false);

        // Stopping the coroutine can leave the grid partly refreshed. The next SetItemsDonated
        // starts the build again from the first item.
        if (itemSetterCoroutine != null) StopCoroutine(itemSetterCoroutine);
    }

    private void SetItemsDonated()
    {
        // Content children are destroyed only while no showcase is registered, which clears the
        // content before the first build. Later opens keep and reuse the existing showcases.
        if (buttonsShown == null || buttonsShown.Count == 0)
        {
            // Destroy demo UI
            foreach (Transform item in itemsDonationScrollView.content)
            {
                Destroy(item.gameObject);
            }
        }

        // Only one build runs at a time, so a new call cancels the one in progress.
        if (itemSetterCoroutine != null) StopCoroutine(itemSetterCoroutine);
        itemSetterCoroutine = StartCoroutine(StaggeredSetting());
    }

    /// <summary>
    /// Walks ValidItems in order and reuses or instantiates a showcase for each item. It binds the
    /// showcase to the item, registers it in buttonsShown and attaches scroll-to-me behaviour
    /// between the donation boundaries. It then moves donated items to the front and stores their
    /// count in ItemsDonated.
    /// </summary>
    private IEnumerator StaggeredSetting()
    {
        // Set Bounds to know when to scroll left or right
        Vector3[] horizontalBounds = {
            new Vector3(donationLeftBoundary.transform.position.x, 0f, 0f),
            new Vector3(donationRightBoundary.transform.position.x, 0f, 0f),
        };

        if (buttonsShown == null)
            buttonsShown = new Dictionary<Item, SimpleItemShowcase>();
        // This list is rebuilt on every pass, so the donated set matches the current
        // donatedToCollector flags.
        unlockedButtons = new List<SimpleItemShowcase>();
        // Instantiate or modify a set item button
        for (int i = 0; i < ValidItems.Count; i++) // can use foreach, but would have to rework "i"
        {
            Item itemSO = ValidItems[i];

            SimpleItemShowcase itemButton = buttonsShown.ContainsKey(itemSO) ? buttonsShown[itemSO] : null;
            if (itemButton == null)
            {
                GameObject newButton = Instantiate(itemButtonTemplate, itemsDonationScrollView.content);
                // Uses the newly instantiated button directly rather than looking it up by child
                // index.
                itemButton = newButton.GetComponent<SimpleItemShowcase>();
            }

            itemButton.SetButton(itemSO);

            if (itemSO.donatedToCollector) unlockedButtons.Add(itemButton);

            if (buttonsShown.ContainsKey(itemSO))
            {
                buttonsShown[itemSO] = itemButton;
            }
            else
            {
                buttonsShown.Add(itemSO, itemButton);
            }

            itemButton.GetComponent<WTIHScroll>().SetScrollToMe(1f, itemsDonationScrollView, null, horizontalBounds, itemButton.transform);

            // Stagger every *this* amount
            if (i % 30 == 0 && i != 0) yield return null;
        }

        SortUnlockedFirst();

        // Set Master Count for donation items
        ItemsDonated = unlockedButtons.Count;

        // The first donation showcase gets focus only when nothing else has it.
        if (EventSystem.current.currentSelectedGameObject == null)
            EventSystem.current.SetSelectedGameObject(itemsDonationScrollView.content.GetChild(0).gameObject);
    }

    /// <summary>
    /// Each SetAsFirstSibling puts a showcase at the very front, so the unlocked showcases end up
    /// in reverse order at the head of the grid. Unlocked [A, B, C] gives C, B, A, then the rest.
    /// </summary>
    private void SortUnlockedFirst()
    {
        for (int i = 0; i < unlockedButtons.Count; i++)
        {
            unlockedButtons[i].transform.SetAsFirstSibling();
        }
    }

    /// <summary>
    /// Writes the donation count and a hint saying how many donations remain until the next reward.
    /// It also animates the progress fill, sets each reward button's state, and then puts focus on
    /// a reward button.
    /// </summary>
    private void SetRewardBar()
    {
        int rewardMultiplier = 10;
        // Donations left to reach the next multiple of ten. 23 donated gives 10 - 3 = 7, and an
        // exact multiple such as 20 gives 10.
        int rewardDiff = rewardMultiplier - (ItemsDonated % rewardMultiplier);

        itemsCountText.text = ItemsDonated.ToString() + " " + DialogueManager.GetLocalizedText("Collector_UI_Item_Count");
        descriptionText.text = DialogueManager.GetLocalizedText("Collector_UI_Explanation").Replace("{itemCount}", rewardDiff.ToString());

        // Fill is determined based on progress (<-where), not the health bar max
        float rewardBarFillAmount = ItemsDonated == 0 ? 0f : (ItemsDonated + 2f) / ValidItems.Count;
        rewardBarFill.DOFillAmount(Mathf.Clamp(rewardBarFillAmount,
                            0f, 1f), .25f);

        // Set Bounds to know when to scroll left or right
        Vector3[] horizontalBounds = {
            new Vector3(rewardLeftBoundary.position.x, 0f, 0f),
            new Vector3(rewardRightBoundary.position.x, 0f, 0f),
        };

        RewardButton previousButton = null;
        WTIHScroll firstSelectable = null;
        foreach (var rewardButton in rewardButtons)
        {
            // The reward index is the button's position under its parent minus two.
            int rewardButtonIndex = rewardButton.transform.GetSiblingIndex() - 2;

            bool picked = CollectorUI.RewardsPicked.Contains(rewardButtonIndex);
            bool outOfRange = rewardButtonIndex >= rewardButtons.Length;
            bool previousPickedOrSelectable = previousButton == null || previousButton.Collected || previousButton.Interactable;
            // The button at index i unlocks once ItemsDonated reaches 10 * (i + 1) and the button
            // before it is collected or interactable, so index 1 needs 20 donations. A button
            // whose index is not below the reward button count instead needs every valid item
            // donated.
            bool itemsConditionMet = outOfRange ? ItemsDonated >= ValidItems.Count : // Set as last one
                                                previousPickedOrSelectable && !(ItemsDonated < rewardMultiplier * (rewardButtonIndex + 1));

            // A claimed reward is never interactive again, and its picked state is passed
            // separately to SetInteractability.
            bool setInteractive = !picked && itemsConditionMet;

            rewardButton.SetInteractability(setInteractive, picked);

            WTIHScroll rewardScroll = rewardButton.GetComponent<WTIHScroll>();
            rewardScroll.SetScrollToMe(1f, rewardButtonView, null, horizontalBounds, rewardButton.transform);

            // The first button seeds the choice, and each later interactive or claimed button
            // replaces it. Focus therefore goes to the last such button, or to the first button
            // when none qualifies.
            if (firstSelectable == null || setInteractive || picked)
                firstSelectable = rewardScroll;
            previousButton = rewardButton;
        }

        // To fix bug when UI open, but no controller attempt to move (setting it as selected gameObject doesn't work)
        // When moving joystick, will finally select properly either way
        firstSelectable.OnSelect(null);
    }

    /// <summary>
    /// An item is donatable when it can be destroyed, its type is one of the six listed types, it
    /// has no newOxAnimator and its name does not contain "Cloth".
    /// </summary>
    public static bool CheckValidItemSO(Item item)
    {
        if (item.canDestroy)
        {
            switch (item.itemType)
            {
                case Item.ItemType.AXE:
                case Item.ItemType.PICKAXE:
                case Item.ItemType.BLADE:
                case Item.ItemType.HAMMER:
                case Item.ItemType.EQUIPMENT:
                case Item.ItemType.OBJECT:
                    if (item.newOxAnimator == null && !item.name.Contains("Cloth")) // ignore cloth objects
                        return true;
                    break;
            }
        }

        return false;
    }

    /// <summary>
    /// Decides whether a specific inventory stack may be donated. A durability-centric item needs a
    /// qualityIndex above zero, and the item must pass CheckValidItemSO and not be donated yet.
    /// </summary>
    public static bool CheckValidItemButton(ItemButton item)
    {
        // Durability-centric items need some quality left
        // Has to not have been donated before

        if (item.LinkedItem.itemSO.IsDurabilityCentric() &&
                item.LinkedItem.qualityIndex <= 0) return false;
        if (CheckValidItemSO(item.LinkedItem.itemSO))
            return !item.LinkedItem.itemSO.donatedToCollector;

        return false;
    }

    /// <summary>
    /// Reacts only when the selection changes to a new non-null object. It plays the highlight
    /// sound and switches the instruction text between reward and donate wording.
    /// </summary>
    protected override void LateUpdate()
    {
        if (EventSystem.current.currentSelectedGameObject == null ||
            lastObjectSelected == EventSystem.current.currentSelectedGameObject) return;

        lastObjectSelected = EventSystem.current.currentSelectedGameObject;

        bool itemButtonCheck = lastObjectSelected.GetComponent<ItemButton>() != null;
        bool rewardButtonCheck = lastObjectSelected.GetComponent<RewardButton>() != null;

        if (!OnHighlightSFX.IsNull) RuntimeManager.PlayOneShot(OnHighlightSFX); // On Select new item

        // The instruction panel is hidden for any selection that is neither an inventory item nor
        // a reward button.
        collectorInstructionsDonate.SetActive(itemButtonCheck || rewardButtonCheck);

        collectorInstructionTextA.text = rewardButtonCheck ? DialogueManager.GetLocalizedText("Collector_UI_Reward_Instruction") :
                                                             DialogueManager.GetLocalizedText("Collector_UI_Donate_Instruction");
    }

    /// <summary>
    /// Acts on press only, and only when the focused object is an inventory ItemButton.
    /// </summary>
    public override void MainInteraction(bool start)
    {
        if (!start || EventSystem.current.currentSelectedGameObject == null) return;

        ItemButton itemButton = EventSystem.current.currentSelectedGameObject.GetComponent<ItemButton>();
        if (itemButton != null)
        {
            // The coroutine runs on UIManager, so it follows UIManager's lifetime rather than this
            // window's.
            UIManager.Instance.StartCoroutine(OnDonate(itemButton));
        }
    }

    /// <summary>
    /// Donates one unit of the item's stack. The guard ignores items already donated, any donation
    /// once every valid item is counted, and items with no showcase in buttonsShown.
    /// </summary>
    public IEnumerator OnDonate(ItemButton itemButton)
    {
        // Prevents donations of tagged items, which are considered to be "invalid" items
        if (itemButton.LinkedItem.itemSO.donatedToCollector ||
            ItemsDonated >= ValidItems.Count ||
            !buttonsShown.ContainsKey(itemButton.LinkedItem.itemSO)) yield break;

        if (!OnDonateSFX.IsNull) RuntimeManager.PlayOneShot(OnDonateSFX);

        // Keep track of item so as not to be donated twice
        itemButton.LinkedItem.itemSO.donatedToCollector = true;

        // Add to counter of total item
        ItemsDonated++;

        // Modify SimpleContent if already instatiated
        var item = buttonsShown[itemButton.LinkedItem.itemSO];
        item.SetButton(itemButton.LinkedItem.itemSO);

        unlockedButtons.Add(item);
        SortUnlockedFirst();
        // Waits one frame after reordering before moving focus to the donated item's showcase.
        yield return null;

        EventSystem.current.SetSelectedGameObject(buttonsShown[itemButton.LinkedItem.itemSO].gameObject);

        // The stack loses one unit. An empty stack is removed from storage; otherwise the storage
        // view is redrawn.
        itemButton.LinkedItem.stackQuantity--;

        if (itemButton.LinkedItem.stackQuantity <= 0)
            StorageManager.RemoveItem(itemButton);
        else UIManager.Instance.StorageUI.RedrawUI();

        // The bar and reward buttons are refreshed last, so they read the incremented count.
        SetRewardBar();
    }

    /// <summary>
    /// Acts on release and moves focus between panels. A donation showcase leads to the first
    /// inventory entry, and any other selection without an ItemButton leads to the first showcase.
    /// An ItemButton, no selection, or an empty target panel leads to the first reward button.
    /// </summary>
    public override void SecondInteraction(bool start)
    {
        if (start) return;

        bool isOnDonatedSlot = EventSystem.current.currentSelectedGameObject != null &&
                        EventSystem.current.currentSelectedGameObject.GetComponent<SimpleItemShowcase>() != null;
        bool isOnPlayerItemSlot = EventSystem.current.currentSelectedGameObject != null &&
                        EventSystem.current.currentSelectedGameObject.GetComponent<ItemButton>() == null;

        Transform playerInventoryContent = UIManager.Instance.StorageUI.PlayerInventory.buttonParent;

        // Move selection between panels
        if (isOnDonatedSlot && playerInventoryContent.childCount > 0)
            EventSystem.current.SetSelectedGameObject(playerInventoryContent.GetChild(0).gameObject);
        else if (isOnPlayerItemSlot && itemsDonationScrollView.content.childCount > 0)
            EventSystem.current.SetSelectedGameObject(itemsDonationScrollView.content.GetChild(0).gameObject);
        else EventSystem.current.SetSelectedGameObject(rewardButtons[0].gameObject);
    }

    /// <summary>
    /// Plays the reward pickup sound only when one is assigned.
    /// </summary>
    public void PlayRewardSFX()
    {
        if (OnPickUpRewardSFX.IsNull) return;
        RuntimeManager.PlayOneShot(OnPickUpRewardSFX);
    }

    #region UI Animations
    protected override void OpenAnimation()
    {
        VerticalSlideDown(transform as RectTransform, true);
    }

    protected override void CloseAnimation()
    {
        VerticalSlideUp(transform as RectTransform, false);
    }
    #endregion
}
