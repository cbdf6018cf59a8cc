/*
 * Gives PlayerInput a handler for control-scheme changes; the handler does nothing.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ControlsChangedTracker : MonoBehaviour
{
    public void OnControlsChanged(PlayerInput playerInput)
    {
    }
}
