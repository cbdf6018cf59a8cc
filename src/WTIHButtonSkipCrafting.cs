/*
 * Plays the item highlight sound whenever this UI element becomes selected, by mouse or
 * navigation.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;

public class WTIHButtonSkipCrafting : MonoBehaviour, ISelectHandler
{
    public void OnSelect(BaseEventData eventData)
    {
        RuntimeManager.PlayOneShot("event:/UI/Inventory/Bag and Chest/Item Button Highlighting");
    }
}
