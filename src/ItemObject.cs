/*
 * Holds one stack of an item definition with its count, quality, durability, enchantment and grid
 * position, and carries out what using that stack means. UseItem branches on the item type: text
 * items open the reader, schematics show their recipe, and consumables pay out coins, restore
 * energy or, for potions, open a confirmation window. The confirm action of that window spends the
 * potion and starts DrinkPotion, which chains into UseTeleportPotion for teleport potions. The two
 * HasSlot overloads test whether the stored grid position points at an empty slot of a given grid.
 */
using Elendow.SpritedowAnimator;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using System.Collections;
using UnityEngine;
using static Item;

[System.Serializable]
public class ItemObject
{
    public Item itemSO;
    public int stackQuantity;
    public float durability;
    public float maxDurability;

    /// <summary>
    /// (-1, -1) marks a stack with no grid position, and both HasSlot overloads reject it; as a
    /// field initializer it is set even when the constructor returns early.
    /// </summary>
    public Vector2 gridPos = new Vector2(-1, -1);

    public int qualityIndex;

    public bool enchanted;

    public ItemObject(Item item, int quantity = 1, int quality = 0, float modifiedDurability = -1, bool enchanted = false)
    {
        this.itemSO = item;

        // A null item leaves count, quality and durability at zero.
        if (itemSO == null)
            return;

        this.stackQuantity = quantity;
        this.qualityIndex = quality;
        float qualityModifier = 1;

        // Quality only picks among three modifiers: any negative value gives 0.5, zero gives 1,
        // any positive value gives 1.5, so base durability 100 at quality 2 gives 150, the same as
        // quality 1.
        if (quality != 0)
            qualityModifier = quality < 0 ? 0.5f : 1.5f;

        maxDurability = item.baseDurability * qualityModifier;

        // A modifiedDurability of zero or below, such as the default -1, means a stack at full
        // durability.
        durability = modifiedDurability > 0 ? modifiedDurability : maxDurability;

        this.enchanted = enchanted;
        // The enchantment bonus is applied after the quality modifier, so base 100 at quality 1
        // enchanted gives 150 * 1.15 = 172.5. A passed-in modifiedDurability is kept as it is.
        if (enchanted)
        {
            if (modifiedDurability <= 0)
                durability *= 1.15f;
            maxDurability *= 1.15f;
        }
    }

    /// <summary>
    /// Uses an item
    /// </summary>
    /// <returns>True if the item was used. False if it can't be used right now.</returns>
    public bool UseItem(ItemButton fromButton)
    {
        // Types other than the three handled below return false, and a false result leaves the
        // stack untouched.
        switch (itemSO.itemType)
        {
            case ItemType.TEXT:
                if (UIManager.Instance.StorageUI.SecondaryStorage != null)
                    return false;

                ReadText(fromButton);
                return true;
            case ItemType.SCHEMATIC:
                UIManager.Instance.RecipeReader.ShowRecipe(fromButton.LinkedItem.itemSO.schematicItem);

                // The schematic is spent once shown: one unit comes off the button's stack, and
                // the button is removed when it reaches zero.
                fromButton.LinkedItem.stackQuantity--;

                if (fromButton.LinkedItem.stackQuantity <= 0)
                    StorageManager.RemoveItem(fromButton);

                return true;
            case ItemType.CONSUMABLE:

                // Max energy is read before any increase below, so recovery uses the old maximum:
                // max 100, an increase of 20 and 0.25 to recover give 25, not 30.
                float playerMaxEnergy = GameManager.Instance.PlayerStats.Energy.MaxEnergy;

                if (UIManager.Instance.StorageUI.SecondaryStorage != null)
                    return false;

                if (itemSO.name.Contains("Coin_Purse"))
                {
                    // While that quest node is active, the purse is kept when the inventory check
                    // for this item returns 1 or less.
                    if (QuestMachine.GetQuestNodeState("DealWithPorgy", "Return Stolen Items") == QuestNodeState.Active && GameManager.Instance.PlayerInventory.CheckInventoryForItem(itemSO) <= 1)
                        return false;

                    FMODUnity.RuntimeManager.PlayOneShot("event:/UI/Items/Coin Purse");
                    GameManager.Instance.PlayerInventory.ChangeCoinAmount(itemSO.GetPrice(enchanted), false, true);
                }
                else if (itemSO.name.Contains("Potion"))
                {
                    // Potions are refused in two quest windows: after the mountain node is true
                    // but before the miner quest succeeds, and while the valley quest is active
                    // before its boat node is true.
                    if (QuestMachine.GetQuestNodeState("MinersChallenge", "Solve the Mountain's Secret") == QuestNodeState.True
                        && QuestMachine.GetQuestState("MinersChallenge") != QuestState.Successful)
                        return false;

                    if (QuestMachine.GetQuestState("SurviveSorrowValley") == QuestState.Active
                       && QuestMachine.GetQuestNodeState("SurviveSorrowValley", "Take Boat Home") != QuestNodeState.True)
                        return false;

                    // The stack is reduced only by the confirm action in ConfirmPotionUse, so a
                    // cancelled window leaves the potion in place.
                    ConfirmPotionUse(fromButton);
                    return true; //Erroneous return to not reduce the item from the players inventory yet
                }
                else
                {
                    FMODUnity.RuntimeManager.PlayOneShot("event:/UI/Items/Eating Food");
                    GameManager.Instance.AchievementTracker.UpdateFoodAchievement(itemSO);

                    if (Mathf.Abs(itemSO.maxEnergyIncrease) > 0)
                        GameManager.Instance.PlayerStats.Energy.MaxEnergy += itemSO.maxEnergyIncrease;

                    if (Mathf.Abs(itemSO.percentageToRecover) > 0)
                        GameManager.Instance.PlayerStats.RecoverEnergy(Mathf.RoundToInt(playerMaxEnergy * itemSO.percentageToRecover));
                }

                fromButton.LinkedItem.stackQuantity--;

                if (fromButton.LinkedItem.stackQuantity <= 0)
                    StorageManager.RemoveItem(fromButton);
                return true;
        }
        return false;
    }
    
    private void ConfirmPotionUse(ItemButton fromButton)
    {
        if(PlayerPawn.Instance != null)
            PlayerPawn.Instance.State = CharacterController2D.State.BLOCKED;
        else if(PlayerController.Instance != null)
            PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);

        UnityEngine.Events.UnityEvent confirm = new UnityEngine.Events.UnityEvent();
        // The coroutine is started on GameManager because this plain serializable class cannot run
        // coroutines itself.
        confirm.AddListener(() => 
        {
            fromButton.LinkedItem.stackQuantity -= 1;
            if (fromButton.LinkedItem.stackQuantity <= 0)
                StorageManager.RemoveItem(fromButton);

            GameManager.Instance.StartCoroutine(DrinkPotion(itemSO.name));
        });

        UnityEngine.Events.UnityEvent cancel = new UnityEngine.Events.UnityEvent();

        // Events and labels are paired by index: confirm goes with Confirm_Text, and the empty
        // cancel event goes with Cancel_Text.
        var confirmActions = new UnityEngine.Events.UnityEvent[] { confirm, cancel };
        var buttonText = new string[] {DialogueManager.GetLocalizedText("Confirm_Text"),
            DialogueManager.GetLocalizedText("Cancel_Text") };

        var text = DialogueManager.GetLocalizedText("Drink_Potion_Text").Replace("{POTION}", itemSO.objectName);

        UIManager.Instance.ShowModalWindow(ModalWindow.Layout.Vertical,
            "", null,
            text, confirmActions, buttonText, true);
    }

    private IEnumerator DrinkPotion(string potionName)
    {
        // For the seven teleport potions, input is switched off and the open window closed before
        // the drinking effect.
        if (potionName == "Potion_Home" || potionName == "Potion_Lumberjack" ||
            potionName == "Potion_BaseCamp" || potionName == "Potion_Hunter" ||
            potionName == "Potion_Alchemist" || potionName == "Potion_Shipwright" ||
            potionName == "Potion_Miner")
        {
            GameManager.Instance.InputHandler.DeactivateInput();
            UIManager.Instance.CurrentWindow.CloseUI();
        }

        FMODUnity.RuntimeManager.PlayOneShot("event:/UI/Items/Drinking Potion");

        // The two-second wait happens only when a PlayerController exists; otherwise the effect
        // applies in the same frame.
        if(PlayerController.Instance != null)
        {
            PlayerController.Instance.BuffVFX.Play("VFX_DRINK_POTION", true, false, default(LoopType));
            yield return new WaitForSeconds(2f);
        }

        switch (potionName)
        {
            case "Potion_Bia":
                if(Mathf.Abs(itemSO.maxEnergyIncrease) > 0)
                {
                    // Unlike food, max energy is raised first and the recovery below reads the new
                    // maximum: max 100, an increase of 20 and 0.25 give 30.
                    GameManager.Instance.PlayerStats.SetMaxEnergy((int)(GameManager.Instance.PlayerStats.Energy.MaxEnergy + itemSO.maxEnergyIncrease));
                }

                if(Mathf.Abs(itemSO.percentageToRecover) > 0)
                    GameManager.Instance.PlayerStats.RecoverEnergy(Mathf.RoundToInt(GameManager.Instance.PlayerStats.Energy.MaxEnergy * itemSO.percentageToRecover));
                break;
            case "Potion_Kaldi":
                PlayerStats.ModifyStatusEffect(PlayerStats.StatusEffect.Tiredness, 1, true);
                break;
            case "Potion_Midas":
                PlayerStats.ModifyStatusEffect(PlayerStats.StatusEffect.Money, 1, true);
                break;
            case "Potion_Vishvakarman":
                PlayerStats.ModifyStatusEffect(PlayerStats.StatusEffect.CraftQuality, 1, true);
                break;
            // Each teleport potion starts its own coroutine with a target scene and tile, and
            // Potion_Home uses the zero tile; names not listed get only the sound and effect.
            case "Potion_Home":
                GameManager.Instance.StartCoroutine(UseTeleportPotion(SceneHandler.Scene.PlayerVillage, Vector3Int.zero));
                break;
            case "Potion_Lumberjack":
                GameManager.Instance.StartCoroutine(UseTeleportPotion(SceneHandler.Scene.LumberjacksVillage, new Vector3Int(14, 1, 0)));
                break;
            case "Potion_BaseCamp":
                GameManager.Instance.StartCoroutine(UseTeleportPotion(SceneHandler.Scene.MinersVillage_BaseCamp, new Vector3Int(-13, 31, 0)));
                break;
            case "Potion_Hunter":
                GameManager.Instance.StartCoroutine(UseTeleportPotion(SceneHandler.Scene.HuntersVillage, new Vector3Int(33, 26, 0)));
                break;
            case "Potion_Alchemist":
                GameManager.Instance.StartCoroutine(UseTeleportPotion(SceneHandler.Scene.AlchemistsVillage, new Vector3Int(32, -21, 0)));
                break;
            case "Potion_Shipwright":
                GameManager.Instance.StartCoroutine(UseTeleportPotion(SceneHandler.Scene.ShipwrightsVillage, new Vector3Int(-36, -22, 0)));
                break;
            case "Potion_Miner":
                GameManager.Instance.StartCoroutine(UseTeleportPotion(SceneHandler.Scene.MinersVillage, new Vector3Int(2, 44, 0)));
                break;
        }
    }

    private IEnumerator UseTeleportPotion(SceneHandler.Scene scene, Vector3Int pos)
    {
        // The player tile is set before the scene load is requested; after waiting for the frame's
        // end, any window still open is closed.
        MapCacheManipulation.ChangePlayerTile(pos, true);
        SceneHandler.Load(scene.ToString());
        yield return new WaitForEndOfFrame();
        if (UIManager.Instance.CurrentWindow != null)
            UIManager.Instance.CurrentWindow.CloseUI();
    }

    private void ReadText(ItemButton fromButton)
    {
        if (UIManager.Instance.TextReader.ShowingText)
            return;

        MessageSystem.SendMessage(PlayerController.Instance, "Read", itemSO.name);

        UIManager.Instance.TextReader.SelectAfterClose = fromButton.gameObject;

        //Swap item to browsed when opened, if possible
        if (itemSO.replacementOnOpen != null)
        {
            // The grid position is read before RemoveItem, and the replacement is then added at
            // that x and y in the storage holding the button; SelectAfterClose is repointed so
            // focus returns to the new button.
            var slot = fromButton.LinkedSlot.gridPos;
            StorageManager.RemoveItem(fromButton);
            var newButton = fromButton.GetComponentInParent<StorageManager>().AddItem(itemSO.replacementOnOpen, 1, (int)slot.x, (int)slot.y);
            PlayerInventoryManager.CallInventoryChangedEvent();
            UIManager.Instance.TextReader.SelectAfterClose = newButton.gameObject;
        }

        UIManager.Instance.TextReader.ShowText(itemSO.textType, itemSO.name, itemSO.imageToShow);
    }

    public bool HasSlot(ItemSlot[,] grid = null)
    {
        // Without a grid, the player inventory is used. Arrays are indexed [row, column], so
        // gridSize.x is the column count and gridPos.y selects the row.
        if (grid == null)
            grid = GameManager.Instance.PlayerInventory.PlayerInventoryGrid;

        Vector2 gridSize = new Vector2(grid.GetLength(1), grid.GetLength(0));

        if ((gridPos.x <= 0 && gridPos.y <= 0) || (gridPos.x >= gridSize.x || gridPos.y >= gridSize.y))
            return false;

        var slot = grid[(int)gridPos.y, (int)gridPos.x];

        if (slot == null)
            return false;

        return slot.IsEmpty();
    }

    public bool HasSlot(StorageSlot[,] grid)
    {
        Vector2 gridSize = new Vector2(grid.GetLength(1), grid.GetLength(0));

        // Any negative coordinate is rejected here, and the emptiness test goes to the wrapped
        // ItemSlot.
        if (gridPos.x < 0 || gridPos.x >= gridSize.x || gridPos.y < 0 || gridPos.y >= gridSize.y)
            return false;

        var slot = grid[(int)gridPos.y, (int)gridPos.x];

        if (slot == null)
            return false;

        return slot.Slot.IsEmpty();
    }
}
