/*
 * Interactable object that always accepts interaction and opens the village upgrade window;
 * confirm and cancel do nothing.
 */
using UnityEngine;

public class ArchitectTable : MonoBehaviour, IUsable
{
    public bool IsInteractable()
    {
        return true;
    }

    public void OnInteract()
    {
        UIManager.Instance.VillageUpgradeUI.OpenUI();
    }

    public void OnConfirm(ItemObject withItem = null){}

    public void OnCancel(){}
}
