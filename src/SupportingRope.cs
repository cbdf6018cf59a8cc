/*
 * Rope that supports a PhysicsObject until the player cuts it. Interacting needs a BLADE-type item
 * in the inventory and room for the reward. A coroutine then plays the pick-up animation, freezes
 * it halfway while the cut sound plays, gives the reward, restores the object's vertical gravity
 * and destroys the rope.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class SupportingRope : MonoBehaviour, IUsable
{
    [SerializeField] public ItemQuantityCombo itemToAdd;
    [SerializeField] private PhysicsObject supportingObject;
    
    [SpaceAttribute]
    [SerializeField] private EventReference OnCutSFX;
    
    public void OnInteract()
    {
        if (OnCutSFX.IsNull)
        {
            // An unset sound falls back to the rope-cutting event path, and the field keeps it for
            // later cuts.
            OnCutSFX = RuntimeManager.PathToEventReference("event:/Actions/Rope Cutting");
        }

        // Check blade
        if (GameManager.Instance.PlayerInventory.ItemsInInventory.FirstOrDefault(x => x.itemSO.itemType == Item.ItemType.BLADE) == null)
        {
            string alert = DialogueManager.GetLocalizedText("Missing_Item_Text").Replace("{TYPE}", DialogueManager.GetLocalizedText("BLADE_Text"));
            WorldUIManager.Instance.AddAlertToShow(alert, type: Alert.AlertType.ERROR);
            return;
        }

        // Check inventory
        if (!GameManager.Instance.PlayerInventory.CheckInventoryForSpace(itemToAdd.item, itemToAdd.quantity))
        {
            string alert = DialogueManager.GetLocalizedText("Inventory_Full_Error_Text");
            WorldUIManager.Instance.AddAlertToShow(alert, type: Alert.AlertType.ERROR);
            return;
        }

        StartCoroutine(CutRope());
    }

    //On broken, the object restores gravity to avoid being stuck
    private void OnDestroy()
    {
        supportingObject.ReactivateVerticalGravity();
    }

    //Literal: returns TrueAlways
    public bool IsInteractable()
    {
        return true; // if this deactivates, later animation problems occur
    }

    // Hug me until I am Cut
    private IEnumerator CutRope()
    {
        PlayerController.Instance.Animator.SetTrigger("PickUp"); //Yes, the weirdness is because of this lurking line
        // Waiting one frame lets the animator enter the PickUp state before its length is read;
        // e.g. a 1 s clip freezes at 0.5 s for half a second.
        yield return null;
        yield return new WaitForSeconds(PlayerController.Instance.Animator.GetCurrentAnimatorStateInfo(0).length / 2f);
        PlayerController.Instance.Animator.speed = 0;
        RuntimeManager.PlayOneShotAttached(OnCutSFX, gameObject);
        yield return new WaitForSeconds(0.5f);
        PlayerController.Instance.Animator.speed = 1;

        if (itemToAdd != null && itemToAdd.item != null) //e.g., Cranes do not give away any items
        {
            GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(itemToAdd.item, itemToAdd.quantity);
        }
        // Gravity is restored here and again from OnDestroy once Destroy takes effect.
        supportingObject.ReactivateVerticalGravity();
        Destroy(gameObject);
    }

    public void OnConfirm(ItemObject withItem = null) {}
    public void OnCancel() {}
}
