/*
 * Holds the static list of pinned items and, every LateUpdate, shows pin card i with item i while
 * hiding cards past the pinned count; two pinned items with three cards leave the third hidden.
 */
using FMODUnity;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;

public class RecipePinsManager : MonoBehaviour
{
    public static List<Item> ItemsPinned;

    [SerializeField]
    PinButton[] pins;

    void Awake() 
    {
        if (ItemsPinned == null) ItemsPinned = new List<Item>();

        // Lets dialogue Lua call UnpinAllRecipes, mapped to the silent variant.
        Lua.RegisterFunction("UnpinAllRecipes", this, SymbolExtensions.GetMethodInfo(() => SilentUnpinRecipes()));
    }

    void LateUpdate()
    {
        for (int i = 0; i < pins.Length; i++)
        {
            bool show = ItemsPinned != null && i < ItemsPinned.Count; 

            if (show)
            {
                pins[i].SetPin(ItemsPinned[i]);
            }

            pins[i].gameObject.SetActive(show); 
        }
    }

    public static void SilentUnpinRecipes() => UnpinAllRecipes(false);

    public static void UnpinAllRecipes(bool withSound = true)
    {
        if (withSound) RuntimeManager.PlayOneShot("event:/UI/Codex & Settings/Unpin Recipe");
        // A new list replaces the old one, so a reference held elsewhere keeps the old items.
        ItemsPinned = new List<Item>();
    }
}
