/*
 * When this object is disabled during an active conversation in which it is the actor or
 * conversant, stops that conversation.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class StopConversationOnDisable : MonoBehaviour
{
    void OnDisable()
    {
        if (DialogueManager.currentConversationState != null)
        {
            if (DialogueManager.currentConversant == transform || DialogueManager.currentActor == transform)
            {
                DialogueManager.StopConversation();
            }
        }
    }
}
