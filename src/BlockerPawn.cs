using PixelCrushers.DialogueSystem;

using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Pawn that stands on a scene exit and asks the player to confirm before loading linkedScene.
/// </summary>
public class BlockerPawn : NPCPawn
{
    public SceneHandler.Scene linkedScene;

    private bool leavingScene;

    public override void ActionOnInteract()
    {
        base.ActionOnInteract();
        ShowModal();
    }

    private void ShowModal()
    {
        // Once Yes was chosen the scene is already loading, so a second interaction must not open
        // another modal.
        if (leavingScene)
        {
            return;
        }

        //We don't want a modal to appear on over the scene change to keep things smooth
        PlayerPawn.Instance.State = CharacterController2D.State.BLOCKED;

        UnityEvent yesEvent = new UnityEvent();
        UnityEvent noEvent = new UnityEvent();

        // Only the Yes button gets a listener; No just closes the modal and leaves the player
        // blocked state to the modal window.
        yesEvent.AddListener(() =>
        {
            leavingScene = true;
            //Teleport the player to the other scene
            SceneHandler.Load(linkedScene.ToString());
        });

        UnityEvent[] events = { yesEvent, noEvent };
        string[] texts = { DialogueManager.GetLocalizedText("Enter_Text"), DialogueManager.GetLocalizedText("Cancel_Text") };

        string title = DialogueManager.GetLocalizedText("Visit_Tile_Text");

        UIManager.Instance.ShowModalWindow(ModalWindow.Layout.Vertical, "", null, title, events, texts, true);
    }
}
