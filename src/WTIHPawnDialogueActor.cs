/*
 * Dialogue actor that sets up world state around conversations. At start it disables alerts and
 * on-screen UI and puts the player and the conversant's pawn into CONVERSATION state. At end it
 * restores them and stops any secret-tile animation under the pawn. A Lua-callable flag can keep
 * the player in CONVERSATION state after the conversation ends.
 */
using PixelCrushers.DialogueSystem;
using PixelCrushers;
using UnityEngine;

public class WTIHPawnDialogueActor : DialogueActor
{
    public ConversationEvents conversationEvents = new ();
    /// <summary>
    /// Cleared at both start and end, so only a Lua call made during the current conversation
    /// affects its ending.
    /// </summary>
    bool shouldBlockAfterConversation = false;
    FMODBarkTypeWriterEffect barkTypeWriter;
    int lastConversantSortingOrder;

    protected override void OnEnable()
    {
        base.OnEnable();
        // default(bool) only builds the expression that identifies the method's signature. The
        // argument is never passed.
        Lua.RegisterFunction(nameof(BlockPlayerAfterConversation), this, SymbolExtensions.GetMethodInfo(() => BlockPlayerAfterConversation(default(bool))));
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Lua.UnregisterFunction(nameof(BlockPlayerAfterConversation));
    }
    
    public void BlockPlayerAfterConversation(bool boolean)
    {
        shouldBlockAfterConversation = boolean;
    }


    public void OnConversationStart(Transform actor)
    {
        WorldUIManager.Instance.AllowAlerts = false;
        MessageSystem.SendMessage(this, $"Started Conversation", DialogueManager.CurrentConversant.name);
        PlayerPawn.Instance.State = CharacterController2D.State.CONVERSATION;

        // The conversant's pawn is switched only when it has a PawnController.
        var actorPawn = DialogueManager.currentConversant.GetComponent<PawnController>();
        if (actorPawn != null)
        { 
            actorPawn.State = CharacterController2D.State.CONVERSATION;
        }
        UIManager.Instance.ToggleOnScreenUI(false, false);
        shouldBlockAfterConversation = false;
        conversationEvents.onConversationStart.Invoke(actor);
    }

    public void OnConversationEnd(Transform actor)
    {
        MessageSystem.SendMessage(this, $"Finished Conversation", DialogueManager.CurrentConversant.name);

        // When the flag is set, the player is left in CONVERSATION state.
        if (!shouldBlockAfterConversation)
        {
            PlayerPawn.Instance.State = CharacterController2D.State.NORMAL;
        }

        var actorPawn = DialogueManager.currentConversant.GetComponent<PawnController>();
        if (actorPawn != null)
        {
            actorPawn.State = CharacterController2D.State.NORMAL; ;
        }

        // Vector3Int.zero is only a placeholder. The check below also requires a pawn before it is
        // used.
        var currentCell = actorPawn != null ? actorPawn.CurrentPosition : Vector3Int.zero;

        // Stops the secret-tile coroutine on the pawn's cell and drops it from the dictionary
        // before resetting that cell's transform.
        if (actorPawn != null && MapManager.Instance.SecretTilesAnimated.ContainsKey(currentCell))
        {
            //Stop the animation
            MapManager.Instance.StopCoroutine(MapManager.Instance.SecretTilesAnimated[currentCell]);
            MapManager.Instance.SecretTilesAnimated.Remove(currentCell);

            //Reset the tilemap offset
            var defaultTransform = new Matrix4x4(new Vector4(1f, 0f, 0f, 0f),
                                                new Vector4(0f, 1f, 0f, 0f),
                                                new Vector4(0f, 0f, 1f, 0f),
                                                new Vector4(0f, -1.5f, 0f, 1f));

            MapManager.Instance.Map.SetTransformMatrix(currentCell, defaultTransform);
        }


        UIManager.Instance.ToggleOnScreenUI(true, false);
        shouldBlockAfterConversation = false;
        WorldUIManager.Instance.AllowAlerts = true;
        conversationEvents.onConversationEnd.Invoke(actor);
    }

}
