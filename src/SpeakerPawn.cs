using UnityEngine;

/// <summary>
/// Pawn that can be talked to. Interacting with it broadcasts "OnUse" with the player's transform.
/// </summary>
public class SpeakerPawn : PathfindingPawn
{
    public override void ActionOnInteract()
    {
        //Don't allow to interact with pawn in the middle of a conversation
        if (PlayerPawn.Instance.State == CharacterController2D.State.CONVERSATION) return;

        // Runs before OnUse so LastTargetPawn already points here when receivers react.
        base.ActionOnInteract();

        // DontRequireReceiver lets pawns with no OnUse handler be used without a Unity error.
        transform.BroadcastMessage("OnUse", PlayerPawn.Instance.transform, SendMessageOptions.DontRequireReceiver);
    }
}
