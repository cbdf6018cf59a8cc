/*
 * Runs the inventory window that shows the player's bag beside an optional second storage, either
 * a chest or an unlimited store. It maps three input actions to picking up, dropping, stacking,
 * quick-swapping, depositing, withdrawing, selling or destroying items. A picked-up item lives in
 * the static ItemHeld together with LastStorage, the grid it is moving over. The UI state switches
 * between UI and HOLDINGITEM to match, and moves, swaps and redraws raise OnItemMovement. OpenUI
 * must run before the input handlers, and CloseUI undoes its setup, though with an item in hand it
 * only tries to put that item back.
 */
using System.Collections;
using PixelCrushers;
using UnityEngine;
using DG.Tweening;
using FMODUnity;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using TMPro;

/// <summary>
/// Implements IUIWindow so the UI manager can open, close and query this window; the static
/// held-item fields are shared by every instance and by the static helpers below.
/// </summary>
public sealed class StorageUI : MonoBehaviour, IUIWindow
{
    /// <summary>
    /// Raised with no arguments after pick-ups, drops and redraws, so listeners must re-read
    /// storage state themselves.
    /// </summary>
    public delegate void ItemMovement();
    public static event ItemMovement OnItemMovement;

    [Header("Templates")]
    public GameObject chestTemplate;
    public GameObject unlimitedStorageTemplate;

    [Space]
    public Sprite defaultSlotBackground;
    public Sprite bottomBorderSlotBackground;
    public Sprite rightBorderSlotBackground;
    public Sprite allBordersSlotBackground;

    [Header("UI Look")]
    public Color defaultSlotColor;
    public Color badQualitySlotColor;
    public Color normalQualitySlotColor;
    public Color goodQualitySlotColor;

    [Header("For Deliveries")]
    [SerializeField] private Transform deliverablesSummary;
    [SerializeField] private GameObject deliverableItemEntry;
    [SerializeField] private Button confirmDeliveryButton;

    public Transform DeliverablesParent => deliverablesSummary;

    public GameObject DeliverableEntry => deliverableItemEntry;

    public Button ConfirmDeliveryButton => confirmDeliveryButton;

    [Header("Runtime")]
    public StorageManager PlayerInventory;
    public StorageManager SecondaryStorage;

    [Space]
    public Merchant InteractingWithMerchant = null;
    public MerchantUI MerchantUI;

    [Space]
    public static ItemButton ItemHeld = null;
    /// <summary>
    /// Storage whose grid the held item is moving over; drops with no slot given use this grid. It
    /// is cleared on close and reassigned in SetSelection when it is null or has no buttons.
    /// </summary>
    public static StorageManager LastStorage;
    [SerializeField] private Vector2 holdingOffset;
    public Vector2 HoldingOffset => holdingOffset;

    [Header("SFX Settings")]
    [SerializeField] private EventReference bagOpenSFX;
    [SerializeField] private EventReference bagCloseSFX;

    [Header("Instructions")]
    [SerializeField] private GameObject instructions;
    [SerializeField] private GameObject wardrobeInstructions;
    [SerializeField] private GameObject deliveryInstructions;
    [SerializeField] private GameObject destroyInstruction;
    [SerializeField] private Image inventoryDarkBackground;

    [SerializeField] private TextMeshProUGUI instructionsA;
    [SerializeField] private TextMeshProUGUI instructionsB;
    [SerializeField] private TextMeshProUGUI instructionsC;

    [SerializeField] private TextMeshProUGUI deliveryInstructionsA;
    [SerializeField] private TextMeshProUGUI deliveryInstructionsB;
    [SerializeField] private TextMeshProUGUI deliveryInstructionsC;

    [SerializeField] private TextMeshProUGUI wardrobeInstructionsA;
    [SerializeField] private TextMeshProUGUI wardrobeInstructionsB;

    [SerializeField] private GameObject[] destroyInstructionObjects;

    /// <summary>
    /// Pending timer for the hold-to-swap-all gesture; it is stopped on release so a short press
    /// becomes a single quick swap.
    /// </summary>
    private Coroutine secondHoldCoroutine;
    /// <summary>
    /// Set when the hold timer has fired SwapAll, so the release that follows does not also swap
    /// the focused item.
    /// </summary>
    private bool hasPerformedSecondHold;

    /// <summary>
    /// True once FirstFrameSetup has chosen a selection; LateUpdate restores lost focus only after
    /// this, and CloseUI resets it.
    /// </summary>
    private bool performedSetup = false;

    /// <summary>
    /// Remembers the last focused item button so the destroy hints are refreshed only when focus
    /// changes, not every frame.
    /// </summary>
    private ItemButton lastSelectedItemButton = null;

    /// <summary>
    /// The window has no open animation, so it never reports animating and can always be cancelled.
    /// </summary>
    public bool InAnimation() => false;
    public bool CanBeCanceled() => true;
    public GameObject GetGameObject() => gameObject;
    public Image InventoryDarkBackground => inventoryDarkBackground;

    public void OpenUI()
    {
        // The merchant panel is opened before SetSelection runs below, which looks for a merchant
        // stock button to focus.
        if (InteractingWithMerchant != null)
        {
            MerchantUI.Open(InteractingWithMerchant);
        }

        // The bag is initialised only when it is inactive, so a bag that is still shown keeps its
        // current state.
        if (!PlayerInventory.gameObject.activeInHierarchy)
        {
            PlayerInventory.Init(null);
            PlayerInventory.gameObject.SetActive(true);
        }

        // The bag-open sound plays only when no second storage is shown.
        if (SecondaryStorage != null)
        {
            SecondaryStorage.gameObject.SetActive(true);
        }
        else
        {
            RuntimeManager.PlayOneShot(bagOpenSFX);
        }
        
        UIManager.Instance.CurrentWindow = this;
        UIManager.Instance.State = UIManager.UIState.UI;

        // Reset and rerun so the selection and the first-open tutorial check happen on each open.
        performedSetup = false;
        FirstFrameSetup();

        instructionsA.text = DialogueManager.GetLocalizedText("Short_Help_Inventory_Main_Input");
        // The second hint uses the bag text for the bag alone or an unlimited store, and the chest
        // text when a chest is open.
        instructionsB.text = SecondaryStorage == null || SecondaryStorage.storageType == StorageManager.StorageType.UNLIMITED ? DialogueManager.GetLocalizedText("Short_Help_Inventory_Second_Input") : DialogueManager.GetLocalizedText("Short_Help_Chest_Second_Input");
        instructionsC.text = DialogueManager.GetLocalizedText("Short_Help_Inventory_Third_Input");

        wardrobeInstructionsA.text = DialogueManager.GetLocalizedText("Short_Help_Wardrobe_Main_Input");
        wardrobeInstructionsB.text = DialogueManager.GetLocalizedText("Short_Help_Wardrobe_Second_Input");

        deliveryInstructionsA.text = DialogueManager.GetLocalizedText("Customer_Delivery_Add_Text");
        deliveryInstructionsB.text = DialogueManager.GetLocalizedText("Customer_Delivery_Remove_Text");
        deliveryInstructionsC.text = DialogueManager.GetLocalizedText("Customer_Delivery_Donate_Text");

        // A delivery in progress overrides the other layouts: only the delivery hints and summary
        // show, and the confirm button is rewired, with RemoveAllListeners keeping repeated opens
        // from adding duplicate donate calls.
        bool cameFromDeliveries = CustomerDelivery.DeliveringItemTo != null;
        DeliverablesParent.gameObject.SetActive(cameFromDeliveries);

        if (cameFromDeliveries)
        {
            deliveryInstructions.SetActive(true);
            wardrobeInstructions.SetActive(false);
            instructions.SetActive(false);

            confirmDeliveryButton.GetComponentInChildren<TextMeshProUGUI>().text = DialogueManager.GetLocalizedText("Confirm_Text");
            confirmDeliveryButton.onClick.RemoveAllListeners();
            confirmDeliveryButton.onClick.AddListener(CustomerDelivery.DonateSelectedItems);
        }
        else if (SecondaryStorage != null && SecondaryStorage.GetType() == typeof(UnlimitedStorageManager))
        {
            // The type check is exact, so only UnlimitedStorageManager itself, not a subclass,
            // selects the wardrobe hints.
            deliveryInstructions.SetActive(false);
            wardrobeInstructions.SetActive(true);
            instructions.SetActive(false);
        }
        else
        {
            deliveryInstructions.SetActive(false);
            wardrobeInstructions.SetActive(false);
            instructions.SetActive(true);
        }

        // Fades the dark backdrop in over half a second; CloseUI fades it back to zero.
        inventoryDarkBackground.DOFade(1f, 0.5f);

        // The general hints move to the end of the sibling order, then the wardrobe hints after
        // them, so the wardrobe panel draws on top of both.
        instructions.transform.SetAsLastSibling();
        wardrobeInstructions.transform.SetAsLastSibling();

        // Turns off panel selection monitoring and key triggers and pauses dialogue while this
        // window owns input; CloseUI restores all three.
        UIPanel.monitorSelection = false;
        UIButtonKeyTrigger.monitorInput = false;
        DialogueManager.Pause();
    }

    public void CloseUI()
    {
        // With an item in hand the first close only tries to put it back and keeps the window
        // open; a later close runs the full teardown.
        if (ItemHeld != null)
        {
            TryDeselection();
            return;
        }

        // Clearing LastStorage makes the next SetSelection start again from the second storage or
        // the bag.
        LastStorage = null;
        PlayerInventory.CloseStorage();
        instructions.SetActive(false);
        wardrobeInstructions.SetActive(false);
        deliveryInstructions.SetActive(false);
        DeliverablesParent.gameObject.SetActive(false);
        inventoryDarkBackground.DOFade(0f, 0.5f);
        
        if (InteractingWithMerchant != null)
        {
            MerchantUI.Close();

            // The merchant's NPC controller, or failing that its pawn, goes back to NORMAL state.
            if (InteractingWithMerchant.npc != null)
            {
                InteractingWithMerchant.npc.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
            }
            else if (InteractingWithMerchant.pawn != null)
            {
                InteractingWithMerchant.pawn.State = CharacterController2D.State.NORMAL;
            }

            InteractingWithMerchant = null;
        }

        // A second storage gets its owner's IsOpen animator flag cleared and its stop-interaction
        // sound played on the owner; otherwise the bag-close sound plays.
        if (SecondaryStorage != null)
        {
            Animator anim = SecondaryStorage.storageOwner.GetComponent<Animator>();
            if (anim != null)
            {
                anim.SetBool("IsOpen", false);
            }

            RuntimeManager.PlayOneShotAttached(SecondaryStorage.storageOwner.stopInteractionSFX, SecondaryStorage.storageOwner.gameObject);
            SecondaryStorage.CloseStorage();
        }
        else
        {
            RuntimeManager.PlayOneShot(bagCloseSFX);
        }
        // Inventory listeners are notified once, after both storages have closed.
        PlayerInventoryManager.CallInventoryChangedEvent();
        
        UIManager.Instance.CurrentWindow = null;
        UIManager.Instance.State = UIManager.UIState.NONE;
        // Only the first active recipient kind is ended, checked in order: NPC recipient, item
        // recipient, then customer delivery.
        if (NPCItemRecipient.InteractingWith != null)
        {
            NPCItemRecipient.InteractingWith.StopInteraction();
        }
        else if (ItemRecipient.InteractingWith != null)
        {
            ItemRecipient.InteractingWith = null;
        }
        else if (CustomerDelivery.DeliveringItemTo != null)
        {
            CustomerDelivery.StopInteraction();
        }

        UIManager.Instance.ShowHelpButton(false);
        performedSetup = false;

        UIPanel.monitorSelection = true;
        UIButtonKeyTrigger.monitorInput = true;
        DialogueManager.Unpause();
    }

    /// <summary>
    /// Puts the held item back on close, trying the cell it hovers over in LastStorage, then the
    /// first empty slot there, then the first empty slot in the other storage. For example,
    /// hovering a full chest cell with no free chest slot sends the item to an empty bag slot. If
    /// every attempt fails the item stays held and the window stays open.
    /// </summary>
    private void TryDeselection()
    {
        Vector2 itemHeldPos = ItemHeld.GridPos;

        StorageManager sameStorage = LastStorage;
        // The other storage is the second storage whenever the item hovers over any storage but
        // that one, and the bag otherwise.
        StorageManager otherStorage =
            SecondaryStorage != null && LastStorage != SecondaryStorage
            ? SecondaryStorage
            : PlayerInventory;

        StorageSlot newSlot = sameStorage.Grid[(int)itemHeldPos.y, (int)itemHeldPos.x];

        // A cell is rejected when it is missing or holds an item that the held one cannot stack
        // onto.
        if (newSlot == null || (newSlot.Slot.LinkedItem != null && !newSlot.Slot.CanStack(ItemHeld.LinkedItem)))
        {
            newSlot = StorageItemManipulation.FindEmptySlot(sameStorage.Grid);
        }

        if (newSlot == null || (newSlot.Slot.LinkedItem != null && !newSlot.Slot.CanStack(ItemHeld.LinkedItem)))
        {
            newSlot = StorageItemManipulation.FindEmptySlot(otherStorage.Grid);
        }

        if (newSlot == null)
        {
            return;
        }

        // The button is animated to the slot over 0.1 seconds, then the slot data is linked by the
        // drop.
        ItemHeld.MoveButton(newSlot, 0.1f);
        DropObjectInSlot(ItemHeld, newSlot);
    }

    /// <summary>
    /// Restores lost focus and keeps the destroy hints in step with the focused item.
    /// </summary>
    private void LateUpdate()
    {
        // Whenever nothing is focused while this window is current and setup is done, focus is put
        // back on a valid button, for example after the focused button was destroyed.
        if (UIManager.Instance.CurrentWindow == this && EventSystem.current.currentSelectedGameObject == null && performedSetup)
        {
            SetSelection();
        }

        if (EventSystem.current.currentSelectedGameObject != null)
        {
            ItemButton itemButton = EventSystem.current.currentSelectedGameObject.GetComponent<ItemButton>();
            // Destroy hints are toggled only when a different item button gains focus, using the
            // same rule that ThirdInteraction checks.
            if (itemButton != null && itemButton != lastSelectedItemButton)
            {
                lastSelectedItemButton = itemButton;
                bool currentCanDestroy = CheckCanDestroy(lastSelectedItemButton.LinkedItem.itemSO);
                foreach (GameObject obj in destroyInstructionObjects)
                {
                    obj.SetActive(currentCanDestroy);
                }
            }
        }
    }

    /// <summary>
    /// Handles the main button on press only, and never during a customer delivery, where the
    /// confirm button handles donations. The first matching context wins: collector donation, NPC
    /// recipient, item recipient, merchant, then plain storage handling.
    /// </summary>
    public void MainInteraction(bool start)
    {
        if (!start || EventSystem.current.currentSelectedGameObject == null || CustomerDelivery.DeliveringItemTo != null)
        {
            return;
        }

        ItemButton itemButton = EventSystem.current.currentSelectedGameObject.GetComponent<ItemButton>();
        // A focused button may be a grid item or an unlimited-store entry; which one decides buy
        // versus sell and withdraw versus deposit.
        UnlimitedItemButton unlimitedItemButton = EventSystem.current.currentSelectedGameObject.GetComponent<UnlimitedItemButton>();
        if (itemButton == null && unlimitedItemButton == null)
        {
            return;
        }

        // The donation coroutine is started on the UI manager, so it runs on that object rather
        // than on this one.
        if (UIManager.Instance.CollectorUI.gameObject.activeInHierarchy)
        {
            UIManager.Instance.StartCoroutine(UIManager.Instance.CollectorUI.OnDonate(itemButton));
        }
        else if (NPCItemRecipient.InteractingWith != null)
        {
            NPCItemRecipient.InteractingWith.OnDonate(itemButton.LinkedItem);
        }
        else if (ItemRecipient.InteractingWith != null)
        {
            ItemRecipient.InteractingWith.OnConfirm(itemButton.LinkedItem);
        }
        else if (InteractingWithMerchant != null)
        {
            // Selling takes grid items, buying takes entries from the merchant's unlimited stock.
            if (itemButton != null)
            {
                MerchantUI.SellItem(itemButton);
            }
            else if (unlimitedItemButton != null)
            {
                MerchantUI.BuyItem(unlimitedItemButton);
            }
        }
        else
        {
            int itemQuantity;
            // Unlimited entries are withdrawn: a single item moves at once, while a larger stack
            // opens a quantity picker from 1 up to the stack size whose confirm callback withdraws
            // the chosen amount. A quantity of zero or less does nothing.
            if (unlimitedItemButton != null)
            {
                UnlimitedStorageManager secondaryStorageManager = SecondaryStorage as UnlimitedStorageManager;
                itemQuantity = unlimitedItemButton.LinkedItem.stackQuantity;
                if (itemQuantity == 1)
                {
                    secondaryStorageManager.WithdrawItem(unlimitedItemButton, 1);
                }
                else if (itemQuantity > 1)
                {
                    UnityEvent onComplete = new UnityEvent();
                    onComplete.AddListener(() =>
                    {
                        secondaryStorageManager.WithdrawItem(unlimitedItemButton, UIManager.Instance.CurrentQuantitySelector.CurrentQuantity);
                    });
                    string withdrawText = DialogueManager.GetLocalizedText("Withdraw_Item_Text");
                    UIManager.Instance.SimpleQuantitySelector.ShowWindow(withdrawText, unlimitedItemButton.LinkedItem.stackQuantity, 1, onComplete, unlimitedItemButton.LinkedItem.itemSO.artwork);
                }
            }
            else if (itemButton != null && SecondaryStorage != null && SecondaryStorage.storageType == StorageManager.StorageType.UNLIMITED)
            {
                // Grid items go the other way into an unlimited store, with the same single-item
                // or picker rule applied to deposits.
                UnlimitedStorageManager secondaryStorageManager = SecondaryStorage as UnlimitedStorageManager;
                itemQuantity = itemButton.LinkedItem.stackQuantity;
                if(itemQuantity == 1)
                {
                    secondaryStorageManager.DepositItem(itemButton, 1);
                }
                else if(itemQuantity > 1)
                {
                    UnityEvent onComplete = new UnityEvent();
                    onComplete.AddListener(() =>
                    {
                        secondaryStorageManager.DepositItem(itemButton, UIManager.Instance.CurrentQuantitySelector.CurrentQuantity);
                    });
                    string depositText = DialogueManager.GetLocalizedText("Deposit_Item_Text");
                    UIManager.Instance.SimpleQuantitySelector.ShowWindow(depositText, itemButton.LinkedItem.stackQuantity, 1, onComplete, itemButton.LinkedItem.itemSO.artwork);
                }
            }
            else if (itemButton != null && UIManager.Instance.State == UIManager.UIState.UI)
            {
                // An item whose UseItem reports true has been used and is not picked up; otherwise
                // it is lifted into the hand.
                if (itemButton.LinkedItem.UseItem(itemButton))
                {
                    return;
                }

                PickObjectFromSlot(itemButton);
            }
            else if (ItemHeld != null && UIManager.Instance.State == UIManager.UIState.HOLDINGITEM)
            {
                // While holding, the main button drops the item into the cell it currently hovers
                // over in LastStorage.
                DropObjectInSlot(ItemHeld, LastStorage.Grid[(int)ItemHeld.GridPos.y, (int)ItemHeld.GridPos.x]);
            }
        }
    }

    /// <summary>
    /// Acts on both press and release. With a chest open and nothing held, press starts a
    /// half-second timer; releasing before it fires quick-swaps the focused item, and holding
    /// through it swaps everything. Without fast swap, release drops the held item or picks up the
    /// focused one.
    /// </summary>
    public void SecondInteraction(bool start)
    {
        if (EventSystem.current.currentSelectedGameObject == null || CustomerDelivery.DeliveringItemTo != null)
        {
            return;
        }

        // Fast swap needs a second storage that is not unlimited and the plain UI state, so it is
        // off while an item is held.
        bool useFastSwap = SecondaryStorage != null && SecondaryStorage.storageType != StorageManager.StorageType.UNLIMITED && UIManager.Instance.State == UIManager.UIState.UI;
        if (start)
        {
            if (useFastSwap)
            {
                // Any earlier timer is stopped so only one hold is timed at once.
                if (secondHoldCoroutine != null)
                {
                    StopCoroutine(secondHoldCoroutine);
                }

                secondHoldCoroutine = StartCoroutine(SecondHoldInteraction());

                // The flag is cleared after starting the coroutine, which cannot set it before its
                // 0.5-second wait ends.
                hasPerformedSecondHold = false;
            }
        }
        else
        {
            ItemButton itemButton = EventSystem.current.currentSelectedGameObject.GetComponent<ItemButton>();
            if (secondHoldCoroutine != null)
            {
                StopCoroutine(secondHoldCoroutine);
                secondHoldCoroutine = null;
            }

            // A release that follows a completed hold does nothing more, since SwapAll already
            // moved the items.
            if (itemButton != null && !hasPerformedSecondHold)
            {
                if (useFastSwap)
                {
                    QuickSwap(itemButton);
                }
                else if (ItemHeld != null)
                {
                    DropObjectInSlot(ItemHeld);
                }
                else
                {
                    PickObjectFromSlot(itemButton);
                }
            }
        }
    }

    /// <summary>
    /// Destroys on release only; items refused by CheckCanDestroy or carrying a replacementOnOpen
    /// are skipped, and DestroyObject still asks for confirmation.
    /// </summary>
    public void ThirdInteraction(bool start)
    {
        if (start || EventSystem.current.currentSelectedGameObject == null)
        {
            return;
        }

        ItemButton itemButton = EventSystem.current.currentSelectedGameObject.GetComponent<ItemButton>();
        if (itemButton == null)
        {
            return;
        }

        if (!CheckCanDestroy(itemButton.LinkedItem.itemSO) || itemButton.LinkedItem.itemSO.replacementOnOpen != null)
        {
            return;
        }

        DestroyObject(itemButton);
    }

    /// <summary>
    /// Two items have rules of their own, matched by asset name: the ember only when the forge
    /// level is above 1, and any name containing Undying_Candle whenever the current scene name
    /// lacks Toots. Every other item needs its canDestroy flag and the Return to Drystan node of
    /// GatheringResources in state True.
    /// </summary>
    public static bool CheckCanDestroy(Item item)
    {
        // The quest state is read before the name checks, even though only the last rule uses it.
        QuestNodeState state = QuestMachine.GetQuestNodeState("GatheringResources", "Return to Drystan");

        if (item.name == "Misc_Eternal_Flame_Ember")
        {
            return PlayerVillageManager.GetForgeLevel() > 1;
        }
        if (item.name.Contains("Undying_Candle"))
        {
            return !SceneHandler.GetCurrentScene().name.Contains("Toots");
        }            

        return item.canDestroy && state == QuestNodeState.True;
    }

    public bool PerformedSetup() => performedSetup;

    public bool PerformSetupAfterAnimation() => false;

    /// <summary>
    /// Marks setup done only after focus and the tutorial check are handled, which is what lets
    /// LateUpdate start restoring focus.
    /// </summary>
    public void FirstFrameSetup()
    {
        SetSelection();
        CheckForTutorial();

        performedSetup = true;
    }

    /// <summary>
    /// Focus goes to the first merchant stock button when the merchant panel is open, otherwise to
    /// the first interactable button of LastStorage. The help button is focused when visible but is
    /// then replaced by a storage button whenever one is interactable.
    /// </summary>
    public void SetSelection()
    {
        if (MerchantUI.gameObject.activeInHierarchy)
        {
            UnlimitedItemButton merchantButton = MerchantUI.GetComponentInChildren<UnlimitedItemButton>();
            if (merchantButton != null)
            {
                EventSystem.current.SetSelectedGameObject(merchantButton.gameObject);
                return;
            }
        }

        if (UIManager.Instance.HelpButton.gameObject.activeInHierarchy)
        {
            EventSystem.current.SetSelectedGameObject(UIManager.Instance.HelpButton.gameObject);
        }

        // When LastStorage is unset or has no buttons, the second storage is chosen if it has
        // buttons, else the bag.
        if (LastStorage == null || LastStorage.buttonParent.childCount <= 0)
        {
            LastStorage = SecondaryStorage != null && SecondaryStorage.buttonParent.childCount > 0 ? SecondaryStorage : PlayerInventory;
        }

        foreach(Transform child in LastStorage.buttonParent)
        {
            CanvasGroup group = child.GetComponent<CanvasGroup>();
            // A button without a CanvasGroup counts as selectable.
            if (group == null || group.interactable)
            {
                EventSystem.current.SetSelectedGameObject(child == null ? null : child.gameObject);
                return;
            }
        }
    }

    /// <summary>
    /// Shows the help window on the first inventory open, tracked by a Dialogue System Lua variable
    /// that is then set to true so later opens skip it.
    /// </summary>
    private void CheckForTutorial()
    {
        const string hasOpenedInventoryLua = "HasOpenedInventory";
        bool hasOpenedInventory = DialogueLua.GetVariable(hasOpenedInventoryLua).asBool;
        if (!hasOpenedInventory)
        {
            UIManager.Instance.ShowHelpWindow();
            DialogueLua.SetVariable(hasOpenedInventoryLua, true);
        }
    }

    /// <summary>
    /// Fires SwapAll after 0.5 seconds of holding unless SecondInteraction stops it on release.
    /// </summary>
    private IEnumerator SecondHoldInteraction()
    {
        yield return new WaitForSeconds(0.5f);

        SwapAll();
        hasPerformedSecondHold = true;
    }

    /// <summary>
    /// Rebuilding is deferred through a coroutine so the storages are refreshed after buttons
    /// destroyed this frame are gone.
    /// </summary>
    public void RedrawUI()
    {
        StartCoroutine(RedrawAfterOneFrame());
    }

    public IEnumerator RedrawAfterOneFrame()
    {
        // Unity removes destroyed objects at the end of the frame, so waiting one frame lets
        // UpdateItems see only live buttons.
        yield return null;

        PlayerInventory.UpdateItems();
        if (SecondaryStorage != null)
        {
            SecondaryStorage.UpdateItems();
        }
        OnItemMovement?.Invoke();

        // Another frame passes so rebuilt buttons exist before focus is restored, and only while
        // this window is still the current one.
        yield return null;
        if (UIManager.Instance.CurrentWindow is StorageUI)
        {
            SetSelection();
        }
    }

    /// <summary>
    /// Asks for confirmation in a modal window, and never for schematics. The text replaces {ITEM}
    /// with the stack count and object name, so a stack of 3 reads as 3 followed by the name.
    /// Confirm clears the held item, returns to UI state and removes the item; cancel runs an empty
    /// event.
    /// </summary>
    public static void DestroyObject(ItemButton button)
    {
        if (button.LinkedItem.itemSO.itemType == Item.ItemType.SCHEMATIC)
        {
            return;
        }

        string windowTitle = DialogueManager.GetLocalizedText("Destroy_Title");
        string windowText = DialogueManager.GetLocalizedText("Destroy_Description");
        string itemDescription = button.LinkedItem.stackQuantity.ToString() + " " + button.LinkedItem.itemSO.objectName;
        windowText = windowText.Replace("{ITEM}", itemDescription);
        UnityEvent confirmAction = new UnityEvent();
        confirmAction.AddListener(() =>
        {
            ItemHeld = null;
            UIManager.Instance.State = UIManager.UIState.UI;
            StorageManager.RemoveItem(button);
        });

        UnityEvent[] actions = new UnityEvent[] { confirmAction, new UnityEvent() };
        string[] buttonTitles = new string[] { DialogueManager.GetLocalizedText("Confirm_Text"), DialogueManager.GetLocalizedText("Cancel_Text") };
        UIManager.Instance.ShowModalWindow(ModalWindow.Layout.Vertical, windowTitle, null, windowText, actions, buttonTitles);
    }

    /// <summary>
    /// Lifts a button into the hand: it draws last, its image shifts by an offset so it looks
    /// raised, and navigation is switched off so direction input moves the item rather than focus.
    /// With resetSlot the slot and button are unlinked and the pick-up sound plays; swaps pass
    /// false because the dropped item takes over that slot.
    /// </summary>
    public static void PickObjectFromSlot(ItemButton itemButton, bool resetSlot = true, Vector2 heldObjectOffset = default)
    {
        itemButton.transform.SetAsLastSibling();
        // Comparing with default means a zero offset, passed or omitted, becomes (15, 15).
        if(heldObjectOffset == default)
        {
            heldObjectOffset = new Vector2(15f, 15f);
        }
        (itemButton.itemImage.transform.parent as RectTransform).anchoredPosition += heldObjectOffset;

        Navigation buttonNavigation = new Navigation() { mode = Navigation.Mode.None };
        itemButton.GetComponent<Button>().navigation = buttonNavigation;

        ItemHeld = itemButton;
        if (resetSlot && itemButton.LinkedSlot != null)
        {
            itemButton.LinkedSlot.LinkedItem = null;
            itemButton.LinkedSlot = null;
            RuntimeManager.PlayOneShot("event:/UI/Inventory/Bag and Chest/Pick Up Item");
        }
        // The storage the button sits under becomes LastStorage, so later moves and drops use its
        // grid.
        StorageManager storage = ItemHeld.GetComponentInParent<StorageManager>();
        
        if(storage != null)
        {
            LastStorage = storage;
        }

        if (storage != null)
        {
            var col = Mathf.RoundToInt(ItemHeld.GridPos.x);
            var row = Mathf.RoundToInt(ItemHeld.GridPos.y);

            // If no slot object named for the button's column and row exists under the storage's
            // slot parent, the method returns before raising OnItemMovement and before entering
            // HOLDINGITEM.
            Transform parentStorage = storage.slotParent.Find("Slot [" + col + ", " + row + "]");
            if (parentStorage == null) return;
        }

        OnItemMovement?.Invoke();
        UIManager.Instance.State = UIManager.UIState.HOLDINGITEM;
    }

    /// <summary>
    /// Drops the held item into a slot: onto a matching stack it merges, into an occupied cell it
    /// swaps so the old item becomes held, otherwise it is placed. With no slot given, the cell
    /// under ItemHeld in LastStorage is used.
    /// </summary>
    public static void DropObjectInSlot(ItemButton currentlyHeld, StorageSlot dropInSlot = null)
    {
        if (dropInSlot == null)
        {
            dropInSlot = LastStorage.Grid[(int)ItemHeld.GridPos.y, (int)ItemHeld.GridPos.x];
        }

        if (dropInSlot == null)
        {
            return;
        }

        // The occupant is looked up among the held button's siblings by matching grid position.
        ItemButton slotItem = dropInSlot.Slot.LinkedItem != null && dropInSlot.Slot.LinkedItem.itemSO != null ?
            currentlyHeld.transform.parent.GetComponentsInChildren<ItemButton>().First(x => x.GridPos == dropInSlot.Slot.gridPos) : null;

        // Merging needs the same item asset, quality and enchantment and room in the target stack.
        // For example, holding 30 over 80 with a maximum of 99 moves 19; the 11 left over fall
        // through to a swap, so the full stack of 99 ends up in hand.
        if (slotItem != null
            && slotItem.LinkedItem.itemSO == currentlyHeld.LinkedItem.itemSO
            && slotItem.LinkedItem.stackQuantity < slotItem.LinkedItem.itemSO.maxStackQuantity
            && slotItem.LinkedItem.qualityIndex == currentlyHeld.LinkedItem.qualityIndex
            && slotItem.LinkedItem.enchanted == currentlyHeld.LinkedItem.enchanted)
        {
            if (StackElements(currentlyHeld, slotItem))
            {
                ItemHeld = null;
                UIManager.Instance.State = UIManager.UIState.UI;

                return;
            }
        }

        // Placing the held item clears ItemHeld; a displaced occupant is then picked up without
        // resetting the slot, because that slot now belongs to the dropped item.
        DropCurrentlyHeld(currentlyHeld, dropInSlot);

        if (slotItem != null)
        {
            EventSystem.current.SetSelectedGameObject(slotItem.gameObject);
            PickObjectFromSlot(slotItem, false);
            RuntimeManager.PlayOneShot("event:/UI/Inventory/Bag and Chest/Switch Item Held");
        }
        else if (UIManager.Instance.CraftingUI.ActiveStationUI == null)
        {
            // The drop sound is skipped while a crafting station UI is active.
            RuntimeManager.PlayOneShot("event:/UI/Inventory/Bag and Chest/Drop Item");
        }
        
        OnItemMovement?.Invoke();
        // State returns to UI only when no swapped item was left in hand.
        if (ItemHeld == null)
        {
            UIManager.Instance.State = UIManager.UIState.UI;
        }
    }

    /// <summary>
    /// Removes the lift offset, restores automatic navigation and links item and slot both ways,
    /// writing the slot's grid position into the item; the button itself is moved separately by
    /// MoveButton.
    /// </summary>
    public static void DropCurrentlyHeld(ItemButton currentlyHeld, StorageSlot dropInSlot)
    {
        (currentlyHeld.itemImage.transform.parent as RectTransform).anchoredPosition = Vector2.zero;

        Navigation buttonNavigation = new Navigation() { mode = Navigation.Mode.Automatic };
        currentlyHeld.GetComponent<Button>().navigation = buttonNavigation;

        dropInSlot.Slot.LinkedItem = currentlyHeld.LinkedItem;
        dropInSlot.Slot.LinkedItem.gridPos = dropInSlot.Slot.gridPos;
        currentlyHeld.LinkedSlot = dropInSlot.Slot;

        ItemHeld = null;
    }

    /// <summary>
    /// Moves as much of the held stack onto the slot's stack as fits, clamped between the slot's
    /// starting count and the item maximum. For example, 40 onto 70 with a maximum of 99 gives 99,
    /// leaves 11 held and returns false; 20 onto 70 gives 90, destroys the held button and returns
    /// true.
    /// </summary>
    private static bool StackElements(ItemButton currentlyHeld, ItemButton slotItem)
    {
        int startingQuan = slotItem.LinkedItem.stackQuantity;
        slotItem.LinkedItem.stackQuantity = Mathf.Clamp(startingQuan + currentlyHeld.LinkedItem.stackQuantity, startingQuan, slotItem.LinkedItem.itemSO.maxStackQuantity);
        currentlyHeld.LinkedItem.stackQuantity -= (slotItem.LinkedItem.stackQuantity - startingQuan);

        slotItem.UpdateButton();

        if (currentlyHeld.LinkedItem.stackQuantity <= 0)
        {
            Destroy(currentlyHeld.gameObject);

            return true;
        }
        else
        {
            currentlyHeld.UpdateButton();

            return false;
        }
    }

    /// <summary>
    /// Steps the held item one cell per call using a 0.25 dead zone on each axis, and both axes can
    /// move in one call. Grids are indexed [row, column], so the x size comes from GetLength(1).
    /// </summary>
    public void MoveItemHeld(Vector2 direction, StorageSlot[,] grid = null)
    {
        if (ItemHeld == null)
        {
            return;
        }

        if(grid == null)
        {
            grid = LastStorage.Grid;
        }

        Vector2 currentGridPos = ItemHeld.GridPos;
        Vector2Int gridDimensions = new Vector2Int(grid.GetLength(1), grid.GetLength(0));

        // At the bag's left edge, moving left crosses into a chest at its last column; at the
        // chest's right edge, moving right crosses into the bag at column 0. The row is clamped to
        // the new grid, so row 5 entering a 4-row chest lands on row 3. Unlimited stores are never
        // entered this way.
        if (Mathf.Abs(direction.x) >= 0.25f)
        {
            float signX = Mathf.Sign(direction.x);
            if (signX < 0 && currentGridPos.x > 0)
            {
                currentGridPos.x--;
            }
            else if (signX > 0 && currentGridPos.x < gridDimensions.x - 1)
            {
                currentGridPos.x++;
            }
            else if (signX < 0 && SecondaryStorage != null && LastStorage != SecondaryStorage && SecondaryStorage.GetType() != typeof(UnlimitedStorageManager))
            {
                LastStorage = SecondaryStorage;
                grid = LastStorage.Grid;
                gridDimensions = new Vector2Int(grid.GetLength(1), grid.GetLength(0));
                currentGridPos = new Vector2(gridDimensions.x - 1, Mathf.Clamp(currentGridPos.y, 0, gridDimensions.y - 1));
            }
            else if(signX > 0 && SecondaryStorage != null && LastStorage != PlayerInventory && SecondaryStorage.GetType() != typeof(UnlimitedStorageManager))
            {
                LastStorage = PlayerInventory;
                grid = LastStorage.Grid;
                gridDimensions = new Vector2Int(grid.GetLength(1), grid.GetLength(0));
                currentGridPos = new Vector2(0f, Mathf.Clamp(currentGridPos.y, 0, gridDimensions.y - 1));
            }
        }

        // Negative y moves to the next row index and positive y to the previous one, staying
        // inside the grid.
        if (Mathf.Abs(direction.y) >= 0.25f)
        {
            float signY = Mathf.Sign(direction.y);
            if (signY < 0 && currentGridPos.y < gridDimensions.y - 1)
            {
                currentGridPos.y++;
            }
            else if (signY > 0 && currentGridPos.y > 0)
            {
                currentGridPos.y--;
            }
        }

        StorageSlot newSlot = grid[(int)currentGridPos.y, (int)currentGridPos.x];
        ItemHeld.MoveButton(newSlot, 0.1f);
    }

    /// <summary>
    /// Pointer variant: jumps the held item straight to the given slot and adopts the storage that
    /// slot sits under.
    /// </summary>
    public static void MoveItemHeld(StorageSlot onSlot)
    {
        LastStorage = onSlot.GetComponentInParent<StorageManager>();
        ItemHeld.MoveButton(onSlot, 0.1f);
    }

    /// <summary>
    /// Sends one item to the other storage, returning false when its remainder could not be placed.
    /// For example, 15 moved onto a stack of 95 with a maximum of 99 tops that stack up by 4 and
    /// places the other 11 in a free slot. With fromSwapAll the sound and redraw are left to
    /// SwapAll.
    /// </summary>
    private bool QuickSwap(ItemButton toSwap, bool fromSwapAll = false)
    {
        toSwap.PerformDeselection(false);

        //get the storage we're moving the item to
        StorageManager storageToSwap = LastStorage != PlayerInventory ? PlayerInventory : SecondaryStorage;

        //try and stack the item with existing items in the destination storage before adding new slots
        foreach (ItemButton button in storageToSwap.buttonParent.GetComponentsInChildren<ItemButton>())
        {
            if (toSwap.LinkedItem.stackQuantity <= 0)
            {
                break; //the full item'stack has been transferred
            }

            // Partial stacking matches on item asset, quality index and enchanted flag.
            if (button.LinkedItem.itemSO == toSwap.LinkedItem.itemSO
                && button.LinkedItem.qualityIndex == toSwap.LinkedItem.qualityIndex
                && button.LinkedItem.enchanted == toSwap.LinkedItem.enchanted)
            {
                //don't subtract the max stack quantity from the current quantity of the item, because that would be negative
                int openSpace = button.LinkedItem.itemSO.maxStackQuantity - button.LinkedItem.stackQuantity;
                if (openSpace > 0)
                {
                    //enough room to swap all of it
                    int quantityToMove = openSpace >= toSwap.LinkedItem.stackQuantity ? toSwap.LinkedItem.stackQuantity : openSpace;
                    toSwap.LinkedItem.stackQuantity -= quantityToMove;
                    button.LinkedItem.stackQuantity += quantityToMove;
                }

                
            }
        }

        // If the stack has more than 0 items, then we should try and find space in the destination storage
        bool success = true;
        if(toSwap.LinkedItem.stackQuantity > 0)
        {
            success = StorageItemManipulation.SwapItemToStorage(toSwap, storageToSwap);
        }
        else
        {
            Destroy(toSwap.gameObject);
        }
        
        // Single swaps play their sound and redraw right away; SwapAll does both once, after the
        // whole loop.
        if (!fromSwapAll)
        {
            RuntimeManager.PlayOneShot("event:/UI/Inventory/Bag and Chest/Swap Item");
            ItemButton.IsQuickSwapping = true;
            RedrawUI();
        }

        return success;
    }

    /// <summary>
    /// Quick-swaps every button from LastStorage to the other storage, skipping the held one, and
    /// stops at the first item that cannot be placed, leaving the rest where they are. It then
    /// redraws once and plays the swap-all sound with a DestinationType label named after the
    /// target's storage type.
    /// </summary>
    private void SwapAll()
    {
        // Captured before the loop so the source and target stay fixed while buttons move.
        StorageManager lastStorage = LastStorage;
        StorageManager swapTo = lastStorage != PlayerInventory ? PlayerInventory : SecondaryStorage;

        foreach (ItemButton itemButton in lastStorage.buttonParent.GetComponentsInChildren<ItemButton>())
        {
            if (ItemHeld != null && ItemHeld == itemButton)
            {
                continue;
            }

            Debug.Log("swapping button");
            bool success = QuickSwap(itemButton, true);
            Debug.Log(success);
            if (!success)
            {
                break;
            }
        }

        RedrawUI();

        var instance = RuntimeManager.CreateInstance("event:/UI/Inventory/Bag and Chest/Swap All Item");
        instance.setParameterByNameWithLabel("DestinationType", swapTo.storageType.ToString(), false);
        instance.start();
        instance.release();
    }

    /// <summary>
    /// Instantiates the chest or unlimited-store template under this window; any other type is
    /// logged and yields null.
    /// </summary>
    public GameObject GenerateNewStorage(StorageManager.StorageType type)
    {
        GameObject instantiated = null;
        switch (type)
        {
            case StorageManager.StorageType.CHEST:
                instantiated = Instantiate(chestTemplate, transform);
                break;
            case StorageManager.StorageType.UNLIMITED:
                instantiated = Instantiate(unlimitedStorageTemplate, transform);
                break;
            default:
                Debug.Log("Not accounted for in generation");
                break;
        }

        if(instantiated == null)
        {
            return null;
        }

        // Scale is set to one after parenting so the new storage shows at its template size.
        instantiated.transform.localScale = Vector3.one;

        return instantiated;
    }

    /// <summary>
    /// Sets the setup flag directly, which gates LateUpdate's focus restore.
    /// </summary>
    public void SetUISetup(bool isSetup)
    {
        performedSetup = isSetup;
    }
}
