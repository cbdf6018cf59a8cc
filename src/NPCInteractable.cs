/*
 * Makes an NPC interactable when it has a returnable generated quest, a valid entry in its own
 * conversation, or a true Lua condition. IsInteractable refreshes the cached quest, conversation
 * flag and linked IUsable. TriggerDialogue then relies on those cached values, so it should follow
 * a check. The order indicator shows whether a quest can be returned here; it is refreshed on
 * start, save-data load, order acceptance and inventory changes, and OnDestroy removes those
 * subscriptions.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;

/// <summary>
/// Description: Handles npc dialogue affect by player items
/// </summary>

public class NPCInteractable : Interactable
{

    /// <summary>
    /// Static, so the NPC that most recently started a quest-return dialogue decides its value; it
    /// is built from the quest's label at index 2, a space, then the label at index 1.
    /// </summary>
    public static string ReturningItem = "";
    DialogueSystemTrigger dialogueTrigger;
    [SerializeField]
    string npcConversation;
    [SerializeField]
    string specialLuaCondition;
    [SerializeField]
    GameObject orderIndicator;
    string generatedQuestConversation = "IMPORTANT / MISC / RETURN ORDER";
    [SerializeField]
    bool usableRequiresConversation = true;
    Quest targetGeneratedQuest;
    IUsable linkedUsable;
    bool usableIsInteractable;
    bool hasImportantConversation;

    protected override void Start()
    {
        base.Start();
        dialogueTrigger = GetComponent<DialogueSystemTrigger>();
        // The trigger's inspector conversation is kept as the default, since TriggerDialogue may
        // swap in the generated-quest conversation and ResetConversation restores this one.
        npcConversation = dialogueTrigger.conversation;
        if (dialogueTrigger.conversationActor == null)
        {
            // A missing actor or conversant falls back to the player and to this object's parent.
            dialogueTrigger.conversationActor = PlayerController.Instance.transform;
        }
        if (dialogueTrigger.conversationConversant == null)
        {
            dialogueTrigger.conversationConversant = transform.parent;
        }

        if (outlineLight != null)
        {
            outlineLight.transform.localPosition = Vector3.zero;
            outlineLight.lightType = UnityEngine.Rendering.Universal.Light2D.LightType.Freeform;
            BoxCollider2D colliderPath = targetSprite.GetComponent<BoxCollider2D>();
            if (colliderPath != null)
            {
                // The outline light becomes a quad spanning the collider's width plus its x offset
                // and rising from y 0 to the collider's height. For example, size (2, 3) with
                // offset x 0.5 gives x from -0.5 to 1.5 and y from 0 to 3; the y offset is not
                // applied.
                float xMax = colliderPath.size.x / 2 + colliderPath.offset.x;
                float xMin = -colliderPath.size.x / 2 + colliderPath.offset.x;
                outlineLight.SetShapePath(new Vector3[] {
                    new Vector3(xMin, 0, 0),
                    new Vector3(xMax, 0, 0),
                    new Vector3(xMax, colliderPath.size.y, 0),
                    new Vector3(xMin, colliderPath.size.y, 0)
                });
            }
        }

        UpdateOrderIcon();
        PixelCrushers.SaveSystem.saveDataApplied += UpdateOrderIcon;
        NoticeBoardQuestGiver.OnAcceptedOrder += UpdateOrderIcon;
        PlayerInventoryManager.OnInventoryChanged += UpdateOrderIcon;
    }

    void OnDestroy()
    {
        PixelCrushers.SaveSystem.saveDataApplied -= UpdateOrderIcon;
        NoticeBoardQuestGiver.OnAcceptedOrder -= UpdateOrderIcon;
        PlayerInventoryManager.OnInventoryChanged -= UpdateOrderIcon;
    }

    public override void OnTriggerEnter2D(Collider2D collision)
    {
        // Only a player on this object's sorting layer, not dragging anything and in the normal
        // state can interact.
        if (collision.CompareTag("Player") && PlayerController.Instance.ObjectSprite.sortingLayerName == sortingLayer
            && PlayerController.Instance.Dragging == null
            // do not interact midway through jumps/climbing/etc.
            && PlayerController.Instance.CharacterState == CharacterController2D.State.NORMAL)
        {
            // The prompt and outline show when the NPC or its linked usable can be interacted
            // with, and are hidden on a later entry once neither can.
            if (IsInteractable() || (linkedUsable != null && linkedUsable.IsInteractable()))
            {
                base.OnTriggerEnter2D(collision);
                if (!InteractionButton.activeInHierarchy)
                {
                    InteractionButton.SetActive(true);
                    outline.gameObject.SetActive(true);
                }
            }
            else if (InteractionButton.activeInHierarchy)
            {
                InteractionButton.SetActive(false);
                outline.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Triggers dialogue manager on player interaction.
    /// </summary>
    public void TriggerDialogue()
    {
        if (!string.IsNullOrEmpty(specialLuaCondition)) {
            // Wrapping in "return (...)" lets any Lua expression serve as the condition. When it
            // is true, OnUse goes to the parent and no quest or usable handling follows.
            Lua.Result result = Lua.Run("return (" + specialLuaCondition + ")");
            if (result.asBool)
            {
                transform.parent.BroadcastMessage("OnUse", transform, SendMessageOptions.DontRequireReceiver);
                return;
            }
        }
        if (targetGeneratedQuest != null)
        {
            // Needs at least three labels on the quest.
            ReturningItem = targetGeneratedQuest.labels[2].value + " " + targetGeneratedQuest.labels[1].value;
        }

        if (hasImportantConversation || targetGeneratedQuest != null)
        {
            // A returnable quest takes priority over the NPC's own conversation; the trigger keeps
            // the swapped conversation until ResetConversation.
            dialogueTrigger.conversation = targetGeneratedQuest != null ? generatedQuestConversation : npcConversation;
            transform.parent.BroadcastMessage("OnUse", transform, SendMessageOptions.DontRequireReceiver);
            //NOTE: if you dont want your item-giving npc to trigger the usable events,
            //  use the IUsable interface on a different object and not on the parent of the NPCInteractable
            if (linkedUsable != null && linkedUsable.IsInteractable() && usableRequiresConversation)
            {
                // When the usable needs the conversation first, its interaction waits for the
                // conversation to end; the handler unsubscribes itself, so it runs once per
                // trigger.
                DialogueManager.Instance.conversationEnded += OnConversationEnded;
                return;
            }
        }
        else if (linkedUsable != null && linkedUsable.IsInteractable())
        {
            // Interact Immediately
            linkedUsable.OnInteract();
        }
    }

    /// <summary>
    /// Callback for interactable's conversation end onUse
    /// </summary>
    private void OnConversationEnded(Transform t)
    {
        DialogueManager.Instance.conversationEnded -= OnConversationEnded;
        linkedUsable.OnInteract();
    }

    /// <summary>
    /// Resets conversation to npcConversation
    /// </summary>
    public void ResetConversation()
    {
        if (dialogueTrigger != null)
        {
            dialogueTrigger.conversation = npcConversation;
        }
        UpdateOrderIcon();
    }

    protected override bool IsInteractable()
    {
        // Each check refreshes the cached quest and conversation flag that TriggerDialogue reads
        // afterwards.
        targetGeneratedQuest = PlayerController.Instance.CanReturnGeneratedQuest(transform.parent.name);
        hasImportantConversation = DialogueManager.ConversationHasValidEntry(dialogueTrigger.conversation);
        if (linkedUsable == null)
        {
            // Looked up only while null, so once found the same usable is kept.
            linkedUsable = GetComponentInParent<IUsable>();
        }
        if (targetGeneratedQuest != null || hasImportantConversation)
        {
            return true;
        }
        if (!string.IsNullOrEmpty(specialLuaCondition))
        {
            Lua.Result result = Lua.Run("return (" + specialLuaCondition + ")");
            return result.asBool;
        }
        return false;
    }

    public void UpdateOrderIcon()
    {
        if (orderIndicator == null)
        {
            return;
        }
        // Also refreshes the cached quest that TriggerDialogue reads.
        targetGeneratedQuest = PlayerController.Instance.CanReturnGeneratedQuest(transform.parent.name);
        orderIndicator.SetActive(targetGeneratedQuest != null);
    }
}
