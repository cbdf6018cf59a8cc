/*
 * Keeps a cart's visuals in step with the player's cart-upgrade string and opens the cart upgrade
 * UI when the cart is used. Upgrade UI changes reach UpdateCart directly, while building updates
 * and applied save data go through CheckCartRepaired, which first fills an empty string from a
 * village zone level. UpdateCart switches between the repaired and broken carts, shows the chests
 * and turns on the sprite children whose names appear in the string. Lua can also read the string
 * through a registered function.
 */
using System;
using System.Linq;
using UnityEngine;
using PixelCrushers;
using PixelCrushers.DialogueSystem;

public class ForgeMobile : MonoBehaviour, IUsable
{
    private PlayerVillageManager village;

    [SerializeField] private GameObject repairedCart;
    [SerializeField] private GameObject brokenCart;
    [SerializeField] private Transform deployedCartSprites, regularCartSprites;
    [Space]
    [SerializeField] private GameObject chest;
    [SerializeField] private GameObject secondaryChest;

    void OnEnable()
    {
        village = GetComponentInParent<PlayerVillageManager>();
        // Removing each handler before adding it means repeated enables still leave only one
        // subscription per event.
        CartUpgradeUI.OnCartUpdated -= UpdateCart;
        BuildingZone.OnUpdatedBuilding -= CheckCartRepaired;
        SaveSystem.saveDataApplied -= CheckCartRepaired;
        CartUpgradeUI.OnCartUpdated += UpdateCart;
        BuildingZone.OnUpdatedBuilding += CheckCartRepaired;
        SaveSystem.saveDataApplied += CheckCartRepaired;
        if (Application.isEditor)
        {
            CheckCartRepaired();
        }
        // Lets dialogue Lua call ReturnCartUpgrade by name; OnDestroy unregisters it.
        Lua.RegisterFunction(nameof(ReturnCartUpgrade), this, SymbolExtensions.GetMethodInfo(() => ReturnCartUpgrade()));
    }

    /// <summary>
    /// Handlers are removed only here, so a disabled cart still reacts to these events.
    /// </summary>
    void OnDestroy()
    {
        CartUpgradeUI.OnCartUpdated -= UpdateCart;
        BuildingZone.OnUpdatedBuilding -= CheckCartRepaired;
        SaveSystem.saveDataApplied -= CheckCartRepaired;
        Lua.UnregisterFunction(nameof(ReturnCartUpgrade));
    }

    private string ReturnCartUpgrade()
    {
        return PlayerPawn.CartUpgrades;
    }

    public bool IsInteractable()
    {
        return true;
    }

    private void CheckCartRepaired()
    {
        // Only an empty string is filled, and a null one is not. For example, a level of 1 in zone
        // index 2 gives "1_Cart", and a level of 0 keeps it "".
        if (PlayerPawn.CartUpgrades == "" && village != null)
        {
            PlayerPawn.CartUpgrades = village.Zones[2].BuildingLevel >= 1 ? "1_Cart" : "";
        }

        UpdateCart();
    }

    public void OnInteract()
    {
        UIManager.Instance.CartUpgradeUI.OpenUI();
    }

    private void UpdateCart()
    {
        bool cartRepaired = PlayerPawn.CartUpgrades != null && PlayerPawn.CartUpgrades.Contains("1_Cart");
        repairedCart.SetActive(cartRepaired);
        brokenCart.SetActive(!cartRepaired);
        // Both chests need the PlayerVillage scene. The secondary chest also needs an ox house
        // level of at least 2.
        chest.SetActive(cartRepaired && SceneHandler.GetCurrentScene().name == SceneHandler.Scene.PlayerVillage.ToString());
        secondaryChest.SetActive(cartRepaired && SceneHandler.GetCurrentScene().name == SceneHandler.Scene.PlayerVillage.ToString() && PlayerVillageManager.GetOxHouseLevel() >= 2);
        
        if (!cartRepaired) return;
        
        // Without a parent PlayerVillageManager, the deployed sprite set is used instead of the
        // regular one.
        bool usingRegularSprites = village != null;
        regularCartSprites.gameObject.SetActive(usingRegularSprites);
        deployedCartSprites.gameObject.SetActive(!usingRegularSprites);
        foreach(Transform child in usingRegularSprites ? regularCartSprites : deployedCartSprites)
        {
            // Names are matched as substrings of the upgrade string, not as exact entries.
            child.gameObject.SetActive(PlayerPawn.CartUpgrades.Contains(child.name));
        }
    }

    public void OnConfirm(ItemObject withItem = null) { }

    public void OnCancel() { }
}
