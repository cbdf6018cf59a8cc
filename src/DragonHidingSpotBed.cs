using System.Collections;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine;

/// <summary>
/// Just a script to control the hiding spot's behaviour
/// Intended to inherit from Bed script and only modify OnInteract() since we don't want to play the sleeping anims
/// Wrote code to register/unregister custom lua functions to use in the DialogueUI (so probably this script could be changed to avoid inheritance and use that instead)
/// </summary>
public class DragonHidingSpotBed : Bed
{
    /// <summary>
    /// Stays true once the player has chosen or the Leave Mountain node is no longer active, and
    /// from then on the bed refuses interaction.
    /// </summary>
    private bool pickedChoice;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Anything other than an active Leave Mountain node counts as already chosen, so this
        // covers both a fresh start and loaded saves.
        pickedChoice = QuestMachine.GetQuestNodeState("MinersChallenge", "Leave Mountain") != QuestNodeState.Active;

        // Register the dialogue conversation lua functions.
        Lua.RegisterFunction(nameof(StayHidden), this, SymbolExtensions.GetMethodInfo(() => StayHidden()));
        // Lua functions are registered by name, so only one enabled instance can own each name at
        // a time; a second bed would replace the first one's binding.
        Lua.RegisterFunction(nameof(WakeUpFromHiding), this, SymbolExtensions.GetMethodInfo(() => WakeUpFromHiding()));
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Unregistering in OnDisable stops the dialogue from calling into a disabled or destroyed
        // bed.
        Lua.UnregisterFunction(nameof(StayHidden));
        Lua.UnregisterFunction(nameof(WakeUpFromHiding));
    }

    public override void OnInteract()
    {
        if (pickedChoice) return; // Happens only at start, manually close until perfect child is chosen

        // Skips the sleep animations in the Bed base class and only notifies usable components on
        // this object, such as a conversation trigger.
        transform.BroadcastMessage("OnUse", transform, SendMessageOptions.DontRequireReceiver);
    }

    private void StayHidden()
    {
        StartCoroutine(HideCoroutine());
        // Set only after the hide coroutine starts, so the bed becomes non-interactable once the
        // player is hidden.
        pickedChoice = true;
    }

    private void WakeUpFromHiding()
    {
        StartCoroutine(WakeUpCoroutine());
    }

    private IEnumerator HideCoroutine()
    {
        PlayerController.Instance.SwitchCharacterControllerState(PlayerController.State.BLOCKED);
        PlayerController.Instance.Animator.SetBool("IsSleeping", true);

        AIUsable bedInteractable = GetComponent<AIUsable>();

        //We change the Sorting Order on only the 8 frames of the sleep animations
        PlayerController.Instance.ObjectSprite.sortingOrder = bedInteractable.SpriteRenderer.sortingOrder + 1;

        //Since some beds might be oriented in the other directions, we force the Player Position to be the Position of this Interactable
        PlayerController.Instance.transform.position = new Vector3(bedInteractable.Position.transform.position.x, PlayerController.Instance.transform.position.y, PlayerController.Instance.transform.position.z);
        // Only the x position is snapped, so the player keeps their own height and depth.
        PlayerController.Instance.transform.eulerAngles = bedInteractable.Position.transform.eulerAngles;

        GameManager.Instance.InputHandler.DeactivateInput();

        PlayerController.Instance.Animator.SetTrigger("StartSleep");
        CameraManager.Instance.FadeBlack(true, 2f);

        // The three-second wait covers the two-second fade to black before the dialogue moves on.
        yield return new WaitForSeconds(3f);
        (DialogueManager.dialogueUI as StandardDialogueUI).OnContinue(); // Skip Dialogue line, go to node: enter bed by choosing perfect kid

    }

    private IEnumerator WakeUpCoroutine()
    {
        CameraManager.Instance.FadeBlack(false, 2f);
        // Input and the sleeping pose are restored only after the two-second fade back in has
        // finished.
        yield return new WaitForSeconds(2f);

        PlayerController.Instance.Animator.SetBool("IsSleeping", false);
        GameManager.Instance.InputHandler.ActivateInput();
    }

    public override bool IsInteractable()
    {
        return !pickedChoice;
    }
}
