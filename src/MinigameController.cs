/*
 * Routes player input and animation events to whichever minigame is currently assigned. Input is
 * ignored when no minigame is set or it is not running. Simple presses go only to non-directional
 * minigames and directional vectors only to non-simple ones. Anvil events reach the minigame only
 * when its exact runtime type is AnvilMinigame.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

public class MinigameController : MonoBehaviour
{
    [SerializeField]
    private Minigame currentMinigame;
    public Minigame CurrentMinigame
    {
        get => currentMinigame;
        set => currentMinigame = value;
    }

    public bool hasSkippedCurrentMinigame = false;

    #region Input
    public void OnBasicInput(InputValue value)
    {
        if (currentMinigame == null || !currentMinigame.InProgress || currentMinigame.inputType == Minigame.InputType.Directional)
            return;

        // A press calls PlayerAction and the release calls CancelPlayerAction, so the minigame
        // sees both edges of the same button.
        if (value.isPressed)
            currentMinigame.PlayerAction();
        else
            currentMinigame.CancelPlayerAction();
    }

    public void OnDirectionalInput(InputValue value)
    {
        if (currentMinigame == null || !currentMinigame.InProgress || currentMinigame.inputType == Minigame.InputType.Simple)
            return;

        currentMinigame.DirectionalInput(value.Get<Vector2>());
    }

    public void OnCancelMinigame(InputValue value)
    {
        // Acts on release rather than press, and only while the minigame is running.
        if (!value.isPressed && currentMinigame != null && currentMinigame.InProgress)
            currentMinigame.OnCancel();
    }
    public void StartMinigame()
    {
        // Does nothing after a skip, with no minigame, or while one is already running, so
        // repeated calls never restart a run in progress.
        if (hasSkippedCurrentMinigame || currentMinigame == null || currentMinigame.InProgress) 
            return;

        currentMinigame.StartMinigame();
    }
    #endregion

    #region Animation events
    private void AnvilHit()
    {
        // Exact type comparison: a subclass of AnvilMinigame would fail this check and the event
        // would be dropped.
        if (currentMinigame == null || currentMinigame.GetType() != typeof(AnvilMinigame))
            return;

        (currentMinigame as AnvilMinigame).RegisterWorldHit();
    }
    private void AnvilAllowHit()
    {
        if (currentMinigame == null || currentMinigame.GetType() != typeof(AnvilMinigame))
            return;

        (currentMinigame as AnvilMinigame).AllowHit();
    }
    #endregion

}
