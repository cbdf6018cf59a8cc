/*
 * Plays the highlight sound when this crafting button is selected, and on click forwards to the
 * enclosing CraftingStationUI, but only while the nearest CanvasGroup allows interaction. The
 * static sound helper labels the crafting event with the active station's name in upper case, or
 * ASSEMBLY when no station is active, then starts and releases it.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;

public class WTIHButtonStartCrafting : MonoBehaviour, ISelectHandler, IPointerClickHandler
{
    public void OnSelect(BaseEventData eventData)
    {
        RuntimeManager.PlayOneShot("event:/UI/Inventory/Bag and Chest/Item Button Highlighting");
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        CanvasGroup area = GetComponentInParent<CanvasGroup>();
        if (area != null && area.interactable)
        {
            transform.parent.GetComponentInParent<CraftingStationUI>().PressedCraftingButton();
        }
    }
    public static void PlayStartCraftingSFX()
    {
        EventInstance sfx = RuntimeManager.CreateInstance("event:/UI/Craft/Select Crafting Button");
        string activeStationName = UIManager.Instance.CraftingUI.ActiveStationUI == null ? "ASSEMBLY" : UIManager.Instance.CraftingUI.ActiveStationUI.name.ToUpper();
        sfx.setParameterByNameWithLabel("CraftingStation", activeStationName);
        sfx.start();
        sfx.release();
    }
}
