using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;


using UnityEngine;

/// <summary>
/// Hide-and-seek kid that follows a target and walks to finalPosition once found.
/// </summary>
public class EasternRainKidPawn : SingleDestinationPawn
{
    #region Kid Variables

    //position, hiding messages
    public int kidIndex;

    public Vector3Int finalPosition;

    #endregion

    #region Random Moving and Interact

    protected override void DoubleCheckPathValidity()
    {
        // Zero target or standing on finalPosition means no recalculation, so a finished kid stays
        // put.
        if (targetPosition == Vector3Int.zero || CurrentPosition == finalPosition)
        {
            return; //We're already in limbo!
        }

        RecalculatePath();
    }

    public override void ActionOnInteract()
    {
        // Kids heading to or at finalPosition are already found and ignore interaction.
        if (CurrentPosition == finalPosition || targetPosition == finalPosition)
        {
            return; //Kid that finished the minigame or this kid attempting to interac tis joke 'n dumb :D
        }

        base.ActionOnInteract();

        //This variable is relevant to the parent quest (Easter Rain)
        DialogueLua.SetVariable("InteractingWithSibling", kidIndex);
        transform.BroadcastMessage("OnUse", PlayerPawn.Instance.transform, SendMessageOptions.DontRequireReceiver); //Dialogue stuff

        if (QuestMachine.GetQuestState("Hide-and-Seek") == QuestState.Active)
        {
            //Finds a new target when it returns to the Westers
            DialogueManager.Instance.conversationEnded += OnConversationEnded;
        }
    }

    private void OnConversationEnded(Transform t)
    {
        DialogueManager.Instance.conversationEnded -= OnConversationEnded;
        ReturnToBowie();
    }

    public override bool IsOnTile(Vector3Int pos) //Its cheaky and dumb
    {
        // While following the player the kid never reports occupying a tile.
        if (target == PlayerPawn.Instance.transform)
        {
            return false; //Kids dont really care about the player
        }

        return base.IsOnTile(pos);
    }

    private void ReturnToBowie()
    {
        // Clearing both keeps FixedUpdate from seeing a target change and restarting the follow.
        lastTarget = target = null;
        targetPosition = finalPosition;

        FindPath();

        //Tell the quest machine we found this kid
        int num = DialogueLua.GetVariable("KidsHidden").asInt;
        // Decremented once per found kid; the message below lets the quest check whether it
        // reaches zero.
        DialogueLua.SetVariable("KidsHidden", num - 1);

        //This will trigger a check to see if we've reached the end of this activity
        MessageSystem.SendMessage(this, "Found", "Hidden Kid");
    }

    #endregion
}
