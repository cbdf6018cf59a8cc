/*
 * Door gated by the MinersChallenge quest. Once the Leave Mountain node is no longer Inactive,
 * interacting passes through straight away; before that, an OnUse message is broadcast down the
 * hierarchy for other components to handle. GoBackToLair is exposed to Dialogue System Lua only
 * while the door is enabled.
 */
using System.Collections;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine;


public class DragonHidingSpotDoor : Door
{
    private bool pickedChoice = false;

    protected override void OnEnable()
    {
        base.OnEnable();
        Lua.RegisterFunction(
            nameof(GoBackToLair),
            this,
            SymbolExtensions.GetMethodInfo(() => GoBackToLair())
        );
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Lua.UnregisterFunction(nameof(GoBackToLair));
    }

    public override void OnInteract()
    {
        // I'm not calling (QuestMachine.GetQuestState("MinersChallenge") == QuestState.Successful); here in case
        // the player decides to switch scenes in between choices.
        pickedChoice = QuestMachine.GetQuestNodeState("MinersChallenge", "Leave Mountain") != QuestNodeState.Inactive;
        if (pickedChoice)
        {
            GoBackToLair();
        }
        else
        {
            this.transform.BroadcastMessage("OnUse", this.transform, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void GoBackToLair()
    {
        this.StartDoorInteraction();
    }

    protected override IEnumerator GoThroughDoorCoroutine()
    {
        // A passage started from Lua during a conversation begins only after that conversation has
        // closed.
        yield return new WaitUntil(() => PixelCrushers.DialogueSystem.DialogueManager.Instance.activeConversation == null);
        yield return base.GoThroughDoorCoroutine();
    }
}
