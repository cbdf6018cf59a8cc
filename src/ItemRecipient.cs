/*
 * A saveable slot that holds one item and counts as solved when that item equals itemRequired.
 * OnInteract empties a filled unsolved slot back to the inventory, or else confirms the required
 * item directly or opens the storage UI with InteractingWith set. OnConfirm swaps in the chosen
 * item, updates the Animator and plays the closing sound. CheckSolution then toggles the
 * Interactable and activateOnSolved and raises the static OnTriedSolution event that ItemLock
 * listens to. The held item's name is saved, and after loading OnSaveDataApplied recomputes Solved
 * and the visuals.
 */
using Elendow.SpritedowAnimator;
using PixelCrushers;
using PixelCrushers.QuestMachine;
using System;
using UnityEngine;
using FMODUnity;

public class ItemRecipient : Saver, IUsable
{
    public delegate void TriedSolution();
    /// <summary>
    /// Static and shared by every recipient, so listeners learn that some recipient changed but not
    /// which one.
    /// </summary>
    public static event TriedSolution OnTriedSolution;

    protected Animator animator;
    protected SpriteAnimator spriteAnimator;

    protected ItemRecipientData a_data = new ItemRecipientData();

    /// <summary>
    /// Static, so only one recipient at a time can be the target of the storage UI.
    /// </summary>
    public static ItemRecipient InteractingWith;

    [Header("Single Item Recipient")]

    [SerializeField]
    protected bool onlyAcceptRequirement = false;

    [SerializeField]
    protected Item itemRequired;
    public bool Solved { get; protected set; } = false;

    [SerializeField]
    protected Item itemContained;

    [SerializeField]
    protected GameObject activateOnSolved;

    [SerializeField]
    protected bool deactivateInteractableOnSolved = true;

    [Header("SFX")]
    [SerializeField]
    private EventReference OnOpeningSFX;
    [SerializeField]
    private EventReference OnClosingSFX;

    [Header("Optional")]
    [SerializeField]
    private SpriteAnimation animationOnItemModified;


    public override void Awake()
    {
        base.Awake();
        animator = GetComponent<Animator>();
        spriteAnimator = GetComponent<SpriteAnimator>();
        SaveSystem.saveDataApplied += OnSaveDataApplied;
    }

    public bool IsInteractable()
    {
        // Interactable when it accepts any item, already holds an item that can be taken back, or
        // the player carries at least one of the required item.
        return !onlyAcceptRequirement || itemContained != null ||
            GameManager.Instance.PlayerInventory.CheckInventoryForItem(itemRequired) > 0;
    }

    protected virtual void OnSaveDataApplied()
    {
        // With no itemRequired set, Solved keeps whatever value it had before loading.
        if(itemRequired != null)
            Solved = itemContained == itemRequired;

        if(animator)
        {
            animator.SetBool("Closed", itemContained != null);
            animator.SetBool("Solved", Solved);
        }
        if(activateOnSolved)
            activateOnSolved?.SetActive(Solved);


        // Passing true marks this as a load-time check; the event still fires, so locks recount
        // after loading.
        CheckSolution(true);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        SaveSystem.saveDataApplied -= OnSaveDataApplied;
    }


    public virtual void OnInteract()
    {
        if(PlayerController.Instance.CharacterState != CharacterController2D.State.NORMAL)
        {
            return;
        }

        // A filled but wrong slot is emptied instead of swapped; a solved slot falls through to
        // the confirm or donate path.
        if(!Solved && itemContained != null)
        {
            Empty();
            return;
        }

        if (onlyAcceptRequirement)
        {
            // Find returns null when no matching stack exists, and OnConfirm then returns without
            // changes.
            OnConfirm(GameManager.Instance.PlayerInventory.ItemsInInventory.Find(
                delegate (ItemObject item) { return item.itemSO == itemRequired && item.stackQuantity > 0; }
            ));
        }
        else
        {
            DonateItem();
        }
    }

    public virtual void OnConfirm(ItemObject withItem)
    {
        InteractingWith = null;
        if (withItem == null)
            return;

        // Any item already held goes back to the player, with surplus sent to the mailbox.
        if (itemContained != null)
            GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(itemContained, 1, sendSurplusToMailbox: true);
        itemContained = withItem.itemSO;
        // The storage window is open only in the donate path, so it is closed only there.
        if (!onlyAcceptRequirement)
            UIManager.Instance.CurrentWindow.CloseUI();

        GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(withItem, 1, true);

        Solved = itemContained == itemRequired;

        if (animator)
        {
            animator.SetBool("Closed", true);
            animator.SetBool("Solved", Solved);

            if (!OnClosingSFX.IsNull)
            {
                FMOD.Studio.EventInstance OnClosingSFXInstance;
                OnClosingSFXInstance = RuntimeManager.CreateInstance(OnClosingSFX);
                RuntimeManager.AttachInstanceToGameObject(OnClosingSFXInstance, transform, false);
                OnClosingSFXInstance.start();
                // The Solved parameter is sent to the sound as 1 or 0; releasing right after start
                // lets FMOD free the instance once it finishes playing.
                OnClosingSFXInstance.setParameterByName("Solved", Solved ? 1 : 0);
                OnClosingSFXInstance.release();
            }
        }

        CheckSolution();
    }

    protected virtual void CheckSolution(bool fromInit = false)
    {
        // Inactive children are included so an Interactable hidden earlier is found again and can
        // be re-shown.
        Interactable interactable = GetComponentInChildren<Interactable>(true);

        if (interactable && deactivateInteractableOnSolved)
            interactable.gameObject.SetActive(!Solved);

        if (activateOnSolved != null)
            activateOnSolved.SetActive(Solved);

        OnTriedSolution?.Invoke();
    }

    public void OnCancel()
    {
        InteractingWith = null;
    }


    protected virtual void DonateItem()
    {
        ItemRecipient.InteractingWith = this;
        UIManager.Instance.StorageUI.OpenUI();
    }
    /// <summary>
    /// Returns the held item to the inventory and reopens the slot; with no space, nothing changes
    /// except an alert, and OnTriedSolution is not raised.
    /// </summary>
    protected virtual void Empty()
    {
        if (!GameManager.Instance.PlayerInventory.CheckInventoryForSpace(itemContained, 1))
        {
            string text = PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("Inventory_Full_Error_Text");
            WorldUIManager.Instance.AddAlertToShow(text);
            return;
        }

        GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(itemContained, 1);
        itemContained = null;
        Solved = false;
        if(animator != null)
        {
            animator.SetBool("Closed", false);

            if (!OnOpeningSFX.IsNull)
            {
                FMOD.Studio.EventInstance OnOpeningSFXInstance;
                OnOpeningSFXInstance = RuntimeManager.CreateInstance(OnOpeningSFX);
                RuntimeManager.AttachInstanceToGameObject(OnOpeningSFXInstance, transform, false);
                OnOpeningSFXInstance.start();
                OnOpeningSFXInstance.release();
            }
        }
        if (activateOnSolved != null)
            activateOnSolved.SetActive(false);
    }

    /// <summary>
    /// Swaps the held item without touching the inventory, recomputes Solved and shows the quest
    /// indicator; a child QuestIndicatorUI is assumed to exist.
    /// </summary>
    public void SetNewItemContained(Item item)
    {
        itemContained = item;
        Solved = itemContained == itemRequired;

        if(spriteAnimator != null)
        {
            if (animationOnItemModified != null)
            {
                spriteAnimator.Play(animationOnItemModified);
            }
        }
        if(animator != null)
        {
            animator.SetTrigger("New Item");
        }

        QuestIndicatorUI myIndicator = gameObject.GetComponentInChildren<QuestIndicatorUI>(true);
        if (!myIndicator.gameObject.activeInHierarchy)
            myIndicator.gameObject.SetActive(true);
        myIndicator.SetIndicator(QuestState.WaitingToStart, true);
    }

    #region Save/Load

    public override string RecordData()
    {
        a_data.ItemContained = EncodeItemsContained();

        return SaveSystem.Serialize(a_data);
    }

    public override void ApplyData(string s)
    {
        // Deserializing into a_data; a null result leaves all state as it was.
        ItemRecipientData data = SaveSystem.Deserialize<ItemRecipientData>(s, a_data);
        if (data == null)
        {
            return;
        }
        a_data = data;

        LoadItemsContained();

        OnSaveDataApplied();
    }

    protected virtual string EncodeItemsContained()
    {
        // Only the asset name is stored, so loading finds it only if it lives under
        // Resources/Items with that name.
        return itemContained == null? "" : itemContained.name;
    }
    protected virtual void LoadItemsContained()
    {
        // A saved empty string clears itemContained; missing data leaves the current or inspector
        // value.
        if (string.IsNullOrEmpty(a_data.ItemContained))
        {//The slot is empty
            if (a_data.ItemContained != null)
                itemContained = null;
            return;
        }

        // Resources.Load gives null for an unknown name, which leaves the slot empty.
        itemContained = Resources.Load<Item>("Items/" + a_data.ItemContained);
    }

    #endregion

    /// <summary>
    /// The base slot accepts every storage button; subclasses narrow the choice.
    /// </summary>
    public virtual bool ButtonInteractability(ItemButton button) { return true; }
}
