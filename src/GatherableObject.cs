/*
 * A world pickup that adds a configured item stack to the player's inventory and plays a looping
 * FMOD sound while it exists. OnInteract checks inventory space, blocks the player and starts
 * GatherCoroutine. The coroutine can wait on the kneel animation, then adds the item, notifies
 * listeners and destroys or deactivates the object. IsInteractable uses the Lua condition from
 * AIUsable to decide whether the pickup is still available, and InitialSceneCheck uses it to set
 * the quest indicator. The loop sound stops on gathering, disable or destroy.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine;

[RequireComponent(typeof(DestructibleSaver), typeof(CallSaveMethodsOnEvent))]
public class GatherableObject : AIUsable, IUsable
{
    [Header("Gatherable Object")]

    [SerializeField]
    private ItemQuantityCombo itemToAdd;
    public ItemQuantityCombo ItemToAdd { get { return itemToAdd; } }
    [Tooltip("Change only if you want to have the item have a different durability than its default")]
    [SerializeField]
    private int itemQuality;
    [Tooltip("Change only if you want to have the item have a different durability than its default")]

    [SerializeField]
    private float itemDurability = -1;

    [Space]
    [SerializeField]
    private bool withKneelAnimation = true;
    [SerializeField]
    private bool triggerOnUse = false;
    [SerializeField]
    private bool destroyOnPickUp = true;

    public EventReference LoopEventSFX;
    public EventReference OnGatherSFX;
    /// <summary>
    /// Holds an invalid handle until PlayLoopingSFX creates the instance, which StopLoopingSFX
    /// checks before acting.
    /// </summary>
    protected FMOD.Studio.EventInstance loopSFXPlaying;


    public override void InitialSceneCheck()
    {
        base.InitialSceneCheck();

        PlayLoopingSFX();

        // The Interactable is fetched lazily, and a QuestIndicatorUI is assumed to exist under it.
        if (!IsInteractable())
        {
            if(Interactable == null) Interactable = GetComponentInChildren<Interactable>();
            Interactable.GetComponentInChildren<QuestIndicatorUI>().SetIndicator(PixelCrushers.QuestMachine.QuestState.WaitingToStart, false);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        StopLoopingSFX();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        StopLoopingSFX();
    }

    /// <summary>
    /// With no item configured the result is false; with checkLuaAtSceneStart set it is true;
    /// otherwise the Lua condition decides, and an empty condition gives false.
    /// </summary>
    public bool IsInteractable()
    {
        if (itemToAdd != null && itemToAdd.item != null)
        {

            if (!checkLuaAtSceneStart)
            {
                if (!string.IsNullOrEmpty(luaCondition))
                {
                    // Wrapping the condition in a return statement makes Lua hand back its value,
                    // read here as a boolean.
                    return PixelCrushers.DialogueSystem.Lua.Run("return (" + luaCondition + ")").asBool;
                }
                else
                {//The item has previously been picked up, so it's no longer interactable
                    return false;
                }
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    public void OnInteract()
    {
        // A full inventory ends the interaction with a localized alert before the player is
        // blocked.
        if(!GameManager.Instance.PlayerInventory.CheckInventoryForSpace(itemToAdd.item, itemToAdd.quantity))
        {
            string text = DialogueManager.GetLocalizedText("Inventory_Full_Error_Text");
            WorldUIManager.Instance.AddAlertToShow(text);
            return;
        }

        PlayerController.Instance.StopMovement();
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);

        StartCoroutine(GatherCoroutine());
    }

    IEnumerator GatherCoroutine()
    {
        StopLoopingSFX();

        if (withKneelAnimation)
        {
            PlayerController.Instance.Animator.SetTrigger("PickUp");
            // One frame is skipped so the Animator has entered the PickUp state before its length
            // is read; waiting half that length adds the item mid-animation.
            yield return null;

            yield return new WaitForSeconds(PlayerController.Instance.Animator.GetCurrentAnimatorStateInfo(0).length / 2);
        }
        if (!OnGatherSFX.IsNull)
            RuntimeManager.PlayOneShotAttached(OnGatherSFX, gameObject);

        

        GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(itemToAdd.item, itemToAdd.quantity, itemQuality, itemDurability, false);

        if(triggerOnUse)
        {
            // BroadcastMessage reaches this object and its children; this class's own OnUse does
            // nothing, and DontRequireReceiver avoids an error when no receiver exists.
            BroadcastMessage("OnUse", PlayerController.Instance.transform, SendMessageOptions.DontRequireReceiver);
        }


        MessageSystem.SendMessage(this, "Found", itemToAdd.item.name);

        if (destroyOnPickUp)
            Destroy(gameObject);
        else
            gameObject.SetActive(false);


        // Only the no-kneel path hands control back here, and only if a conversation or death has
        // not already taken over the player state.
        if (!withKneelAnimation)
        {
            CharacterController2D.State playerState = PlayerController.Instance.CharacterState;
            if (playerState != CharacterController2D.State.CONVERSATION &&
            playerState != CharacterController2D.State.DEAD)
            {
                PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);

                PlayerController.Instance.ReactivateVerticalGravity();
            }
        }

    }

    public void OnUse(Transform actor)
    {
        //Do nothing
    }


    public void OnConfirm(ItemObject withItem = null)
    {
        //Do nothing
    }

    public void OnCancel()
    {
        //Do nothing
    }

    #region SFX
    public virtual void PlayLoopingSFX()
    {
        if (LoopEventSFX.IsNull) return;

        loopSFXPlaying = RuntimeManager.CreateInstance(LoopEventSFX);
        RuntimeManager.AttachInstanceToGameObject(loopSFXPlaying, transform, false);

        loopSFXPlaying.start();
    }
    protected virtual void StopLoopingSFX()
    {
        // The validity check lets repeated calls, such as gathering followed by OnDisable, do
        // nothing after the first release.
        if (!loopSFXPlaying.isValid()) return;

        loopSFXPlaying.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        loopSFXPlaying.release();
    }
    #endregion

}
