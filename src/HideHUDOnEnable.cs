/*
 * Hides the on-screen HUD while this object is enabled and shows it again on disable, passing
 * partialHide both times.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class HideHUDOnEnable : MonoBehaviour
{
    public bool partialHide;

    void OnEnable() 
    {
        UIManager.Instance.ToggleOnScreenUI(false, partialHide);
    }

    void OnDisable() 
    {
        if (PlayerController.Instance != null)
        {
            // Leaves the HUD hidden while a conversation is still running.
            if (PlayerController.Instance.CharacterState == CharacterController2D.State.CONVERSATION ||
                DialogueManager.Instance.activeConversation != null) return;
        }
        UIManager.Instance.ToggleOnScreenUI(true, partialHide);
    }
}
