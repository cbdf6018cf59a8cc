using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary>
/// Description: Custom component to handle the event triggers used for triggering visual effects 
/// when a conversation begins and ends.
/// </summary>
public class WTIHDialogueSystemEvents : MonoBehaviour
{
    [Tooltip("Conversation Events")]
    public DialogueSystemEvents.ConversationEvents conversationEvents = new DialogueSystemEvents.ConversationEvents();

    bool shouldBlockAfterConversation = false;

    private void OnEnable()
    {
        // Lets dialogue Lua call BlockPlayerAfterConversation(true) to keep the player and UI
        // locked after the conversation ends.
        Lua.RegisterFunction("BlockPlayerAfterConversation", this,
            SymbolExtensions.GetMethodInfo(() => BlockPlayerAfterConversation(false)));
    }
    private void OnDisable()
    {
        Lua.UnregisterFunction("BlockPlayerAfterConversation");
    }
    public void BlockPlayerAfterConversation(bool boolean)
    {
        shouldBlockAfterConversation = boolean;
    }
    public void OnConversationStart(Transform actor)
    {
        MessageSystem.SendMessage(this, "Started Conversation", DialogueManager.CurrentConversant.name);

        // Prevent player from moving when talking to NPC
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.CONVERSATION);

        UIManager.Instance.ToggleOnScreenUI(false, false);  // Hide most gameplay UI
        CameraManager.Instance.ToggleCinematicBars(true, 0.5f);     // Enable cinematic bars

        // Reset every conversation so a block request never carries over from a previous
        // conversation.
        shouldBlockAfterConversation = false;

        // Do the same action with the GameObject conversant if they have a CharacterController2D component
        CharacterController2D conversantController = DialogueManager.currentConversant.GetComponent<CharacterController2D>();
        if (conversantController != null)
        {
            // Records the conversant's state from before the conversation, unless it is already
            // CONVERSATION, so the end handler can restore it.
            if (conversantController.CharacterState != CharacterController2D.State.CONVERSATION)
                conversantController.PreviousState = conversantController.CharacterState;
            conversantController.SwitchCharacterControllerState(CharacterController2D.State.CONVERSATION);
        }

        conversationEvents.onConversationStart.Invoke(actor);
    }

    public void OnConversationEnd(Transform actor)
    {
        MessageSystem.SendMessage(this, "Finished Conversation", DialogueManager.CurrentConversant.name);
        // When a block was requested, the UI, bars and player state are all left as they were for
        // whatever runs next.
        if (!shouldBlockAfterConversation)
        {
            // Show UI again after the conversation ends
            UIManager.Instance.ToggleOnScreenUI(true, false);
            CameraManager.Instance.ToggleCinematicBars(false, 0.5f);

            // Ensure the player character is set back to normal
            PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        }

        // Do the same action with the GameObject conversant if they have a CharacterController2D component
        CharacterController2D conversantController = DialogueManager.currentConversant.GetComponent<CharacterController2D>();
        // The conversant is restored only if still in CONVERSATION, so states changed during the
        // conversation are kept.
        if (conversantController != null && conversantController.CharacterState == CharacterController2D.State.CONVERSATION)
        {
            conversantController.SwitchCharacterControllerState(conversantController.PreviousState);
        }

        // Clear selection in case continue button was selected to prevent accidental button presses
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

        conversationEvents.onConversationEnd.Invoke(actor);
    }
}
