/*
 * Bell that rings only if the inventory holds some item of type HAMMER, and otherwise shows a
 * missing-item alert with the lowercased type name. Ringing plays the animation and sound, then
 * marks the cave hole whose prowl area covers the bell's position as closest to the sound.
 */
using FMODUnity;
using PixelCrushers.DialogueSystem;
using System.Linq;
using UnityEngine;

public class CaveBell : MonoBehaviour, IUsable
{
    [SerializeField] private Animator animator;
    [SerializeField] private EventReference OnRungSFX = default;

    public void OnInteract()
    {
        if (GameManager.Instance.PlayerInventory.ItemsInInventory.FirstOrDefault(x => x.itemSO.itemType == Item.ItemType.HAMMER) == null)
        {
            string toShow = DialogueManager.GetLocalizedText("Missing_Item_Text");
            toShow = toShow.Replace("{TYPE}", Item.ItemType.HAMMER.ToString().ToLower());
            WorldUIManager.Instance.AddAlertToShow(toShow, type: Alert.AlertType.ERROR);
            return;
        }
        if (animator != null)
            animator.SetTrigger("Ring");
        RuntimeManager.PlayOneShotAttached(OnRungSFX, gameObject);
        CaveHole.GetAppropriateHole(transform.position);
    }

    #region Voice
    public void OnConfirm(ItemObject withItem = null)
    {
    }
    public void OnCancel()
    {
    }
    public bool IsInteractable()
    {
        return true;
    }
    #endregion
}
