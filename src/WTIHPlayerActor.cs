/*
 * Prepares the world when a conversation starts and restores it when it ends. At the start it puts
 * player and conversant into conversation state, hides on-screen UI and alerts, and changes the
 * NPC's sorting order and rotation permission; at the end it undoes these. Two Lua functions,
 * registered while the actor is enabled, let a conversation keep the player blocked afterwards or
 * release the conversant early. For barks, it points the bark typewriter effect at an FMOD voice
 * event chosen from the speaker's name.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using DG.Tweening;
using FMODUnity;
using Pathfinding;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class WTIHPlayerActor : DialogueActor
{
    public DialogueSystemEvents.ConversationEvents conversationEvents = new DialogueSystemEvents.ConversationEvents();
    bool shouldBlockAfterConversation;
    FMODBarkTypeWriterEffect barkTypeWriter;
    int lastConversantSortingOrder;
    bool couldRotateBefore;
    #region Lua Functions

    protected override void OnEnable()
    {
        base.OnEnable();
        // The false inside the lambda only identifies the method; Lua supplies the real bool when
        // it calls the function.
        Lua.RegisterFunction("BlockPlayerAfterConversation", this, SymbolExtensions.GetMethodInfo(() => BlockPlayerAfterConversation(false)));
        Lua.RegisterFunction("FreeConversant", this, SymbolExtensions.GetMethodInfo(() => FreeConversant()));
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Lua.UnregisterFunction("BlockPlayerAfterConversation");
        Lua.UnregisterFunction("FreeConversant");
    }

    public void BlockPlayerAfterConversation(bool boolean)
    {
        shouldBlockAfterConversation = boolean;
    }

    public void FreeConversant()
    {
        NPCMovementController npcMovement = DialogueManager.currentConversant.GetComponent<NPCMovementController>();

        if(npcMovement == null){ return; }

        npcMovement.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
    }
    #endregion
    #region Code borrowed from Dialogue Actor



    public void OnConversationStart(Transform actor)
    {
        WorldUIManager.Instance.AllowAlerts = false;
        // A non-empty ReturningItem marks an order, so listeners receive Started Order instead of
        // Started Conversation, along with the conversant's name.
        string msg = NPCInteractable.ReturningItem == "" ? "Started Conversation" : "Started Order";
        MessageSystem.SendMessage(this, msg, DialogueManager.CurrentConversant.name);
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.CONVERSATION);
        PlayerController.Instance.SetDirection(0);
        UIManager.Instance.ToggleOnScreenUI(false);
        // Fades out of black only if the black overlay is at least partly visible.
        if(CameraManager.Instance.BlackImage.color.a > 0f)
        {
            CameraManager.Instance.FadeBlack(false, 0.5f);
        }
        // Reset on each start so a block requested in an earlier conversation does not carry over;
        // Lua may set it again during this one.
        shouldBlockAfterConversation = false;
        conversationEvents.onConversationStart.Invoke(actor);
        NPCMovementController selectedConversant = DialogueManager.currentConversant.GetComponent<NPCMovementController>();
        // Conversants without an NPCMovementController skip the NPC setup below.
        if (selectedConversant == null) { return; }
        selectedConversant.StopMovement();
        // The original order is saved before the NPC may be placed one below the player, so
        // OnConversationEnd can restore it.
        lastConversantSortingOrder = selectedConversant.ObjectSprite.sortingOrder;
        if (selectedConversant.changeSortingOrderDuringConversation)
        {
            selectedConversant.ObjectSprite.sortingOrder = PlayerController.Instance.ObjectSprite.sortingOrder - 1;
        }
        couldRotateBefore = selectedConversant.CanRotate;
        selectedConversant.CanRotate = selectedConversant.allowRotationForConversation;
        // PreviousState is saved only when the NPC is not already in conversation, so a repeated
        // start does not overwrite it with CONVERSATION.
        if (selectedConversant.CharacterState != CharacterController2D.State.CONVERSATION)
        {
            selectedConversant.PreviousState = selectedConversant.CharacterState;
        }
        selectedConversant.SwitchCharacterControllerState(CharacterController2D.State.CONVERSATION);
    }

    public void OnConversationEnd(Transform actor)
    {
        NPCInteractable.ReturningItem = "";
        MessageSystem.SendMessage(this, "Finished Conversation", DialogueManager.CurrentConversant.name);
        // When Lua blocked the player, control and on-screen UI stay off. A dodging player is left
        // in its dodge state.
        if (!shouldBlockAfterConversation)
        {
            if (PlayerController.Instance.CharacterState != CharacterController2D.State.DODGING) { PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL); }
            UIManager.Instance.ToggleOnScreenUI(true);
        }

        NPCMovementController npcMovement = DialogueManager.currentConversant.GetComponent<NPCMovementController>();
        // Restoration happens only while the NPC is still in CONVERSATION. After FreeConversant
        // has set it to NORMAL, sorting order and rotation are not restored here.
        if (npcMovement != null && npcMovement.CharacterState == CharacterController2D.State.CONVERSATION)
        {
            npcMovement.ObjectSprite.sortingOrder = lastConversantSortingOrder;
            npcMovement.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
            npcMovement.Animator.SetBool("Speaking", false);
            npcMovement.CanRotate = couldRotateBefore;
        }
        DialogueManager.currentConversant.GetComponentInChildren<NPCInteractable>()?.ResetConversation();
        EventSystem.current.SetSelectedGameObject(null);
        WorldUIManager.Instance.AllowAlerts = true;
        conversationEvents.onConversationEnd.Invoke(actor);

        // Start over on any interacts player is currently inside.
        foreach (var interact in PlayerController.Instance.targetInteracts)
        {
            // Sends enter again to every interact the player still overlaps, because no new
            // physics enter event fires while the player stays inside.
            interact.OnTriggerEnter2D(PlayerController.Instance.Collider2D);
        }
    }
    #endregion

    void OnBarkLine(Subtitle subtitle)
    {
        if (barkTypeWriter == null)
        {
            if (!FindBarkTypeWriterEffect()) { return; }
        }

        // The player uses event:/VoiceSFX/PLAYER. Anyone else uses their name uppercased with
        // spaces removed, so a speaker named Old Guard maps to event:/VoiceSFX/OLDGUARD.
        string sfx = subtitle.speakerInfo.isPlayer ?
            "event:/VoiceSFX/PLAYER" : $"event:/VoiceSFX/{subtitle.speakerInfo.Name.ToUpper().Replace(" ", "")}";
        barkTypeWriter.SFXToPlay = sfx;
        barkTypeWriter.barker = this.gameObject;
    }

    bool FindBarkTypeWriterEffect()
    {
        // Looks for the effect under the bark UI. A miss returns false, so OnBarkLine skips setup
        // and searches again on the next bark.
        barkTypeWriter = barkUISettings.barkUI.GetComponentInChildren<FMODBarkTypeWriterEffect>();
        return barkTypeWriter != null;
    }

}
