/*
 * Interactable that plays an optional sound and opens the crafting UI's child named "Assembly" at
 * the forge level read when the table was last enabled; confirm and cancel do nothing.
 */
using FMODUnity;
using UnityEngine;

public class AssemblyTable : MonoBehaviour, IUsable
{
    public EventReference startInteractionSFX;
    private int forgeLevel;

    public void OnInteract()
    {
        if (!startInteractionSFX.IsNull)
        {
            RuntimeManager.PlayOneShotAttached(startInteractionSFX, gameObject);
        }
        CraftingStationUI assemblyUI = UIManager.Instance.CraftingUI.transform.Find("Assembly").GetComponent<CraftingStationUI>();
        assemblyUI.OpenUI(forgeLevel);
    }

    private void OnEnable()
    {
        forgeLevel = PlayerVillageManager.GetForgeLevel();
    }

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
}
