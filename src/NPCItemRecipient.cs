/*
 * Lets the player hand an NPC a single item, which the NPC keeps across saves. OnEnable registers
 * a Lua function named "GiveItem" plus the object name; calling it marks this NPC as
 * InteractingWith and, after 0.1 seconds, opens the storage UI. OnDonate takes the chosen item
 * from the player, returns any item held before, stores the new one through SetNewHolding, and
 * resumes the conversation. Subclasses narrow which items may be chosen and react to the new item.
 */
using System.Collections;
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using static PixelCrushers.DialogueSystem.SymbolExtensions;

public class NPCItemRecipient : Saver
{
    [SerializeField]
    protected Item holdingItem;
    [SerializeField]
    protected AnimatorOverrideController defaultAnimator;
    protected ObjectCustomizationData o_data = new ObjectCustomizationData();

    /// <summary>
    /// Static, so only one recipient is active at a time; StopInteraction and OnDonate clear it.
    /// </summary>
    public static NPCItemRecipient InteractingWith;

    protected NPCMovementController npc;
    protected AIAgent ai;

    public override void Awake()
    {
        base.Awake();
        npc = GetComponent<NPCMovementController>();
        ai = GetComponent<AIAgent>();
    }
    public override void OnEnable()
    {
        base.OnEnable();
        // The object name makes each recipient's Lua function distinct; OnDisable unregisters the
        // same name.
        Lua.RegisterFunction("GiveItem" + gameObject.name, this, SymbolExtensions.GetMethodInfo(() => GiveItem()));
    }

    public override void OnDisable()
    {
        base.OnDisable();

        Lua.UnregisterFunction("GiveItem" + gameObject.name);
    }

    public override string RecordData()
    {
        o_data = new ObjectCustomizationData();
        // Stored as an index into the items database, or -1 when nothing is held; ApplyData
        // ignores negative values.
        o_data.holdingItem = holdingItem == null ? -1 : BlacksmithManager.ItemsDatabase.LookupIndex(holdingItem);
        return SaveSystem.Serialize(o_data);
    }

    public override void ApplyData(string s)
    {
        ObjectCustomizationData data = SaveSystem.Deserialize<ObjectCustomizationData>(s, o_data);
        if (data == null)
        {
            return;
        }
        o_data = data;
        if (o_data.holdingItem < 0)
        {
            return;
        }
        // The held item is applied 0.1 seconds later by the coroutine, not during ApplyData.
        StartCoroutine(SetHoldingAfterOneFrame());
    }

    void GiveItem()
    {
        StartCoroutine(GiveItemAfterSubtitleDisable());
    }
    IEnumerator GiveItemAfterSubtitleDisable()
    {
        yield return new WaitForSeconds(0.1f);
        InteractingWith = this;
        
        UIManager.Instance.StorageUI.OpenUI();
    }

    public void StopInteraction()
    {
        InteractingWith = null;
        if (ai != null)
        {
            // Lets the AI agent plan again once the interaction ends.
            ai.Replan = true;
        }
        DialogueManager.StopConversation();
    }

    public virtual void OnDonate(ItemObject withItem)
    {
        InteractingWith = null;
        UIManager.Instance.CurrentWindow.CloseUI();
        // One unit of the donated item leaves the inventory before the previously held item is
        // returned, so the two are swapped.
        GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(withItem, 1);
        if (holdingItem != null)
        {
            GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(holdingItem, 1);
            holdingItem = null;
        }
        SetNewHolding(withItem.itemSO);

        // Puts the player back into conversation state and sends "GaveItem" to the dialogue
        // sequencer.
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.CONVERSATION);
        MessageSystem.SendMessage(this, "Gave Item", gameObject.name);
        Sequencer.Message("GaveItem");
    }

    public virtual bool ButtonInteractability(ItemButton itemButton)
    {
        // By default every item button can be chosen.
        return true;
    }

    protected virtual void SetNewHolding(Item itemSO)
    {
        holdingItem = itemSO;
    }

    protected IEnumerator SetHoldingAfterOneFrame()
    {
        yield return new WaitForSeconds(0.1f);
        Item i = BlacksmithManager.ItemsDatabase.LookupItem(o_data.holdingItem);
        SetNewHolding(i);
    }
}
