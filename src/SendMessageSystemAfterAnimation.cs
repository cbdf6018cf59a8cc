using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary>
/// Used to send a message system message after a specific state.
/// Sender is always animator and separator is always ' ' (empty space).
/// </summary>
public class SendMessageSystemAfterAnimation : StateMachineBehaviour
{
    [SerializeField] private string message;
    [SerializeField] private string param;

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The same message goes out through both MessageSystem and the Sequencer.
        MessageSystem.SendMessage(animator, message, param);
        // Joined by one space. For example, message "Open" with param "Door" becomes "Open Door".
        Sequencer.Message($"{message} {param}");
    }
}
