/*
 * Keeps one saved progress record and calls GameManager.TriggerAchievement when a counter or flag
 * in it reaches a fixed threshold. Each public Update method records one kind of event, such as
 * crafting, orders, pets, buildings or food, and then checks only its own threshold. After a
 * threshold is reached, each later call triggers that achievement again. RecordData and ApplyData
 * move the whole record through the PixelCrushers SaveSystem, so counts and flags carry across
 * saves.
 */
using System.Linq;
using PixelCrushers;
using UnityEngine;

public class AchievementTracker : Saver
{
  /// <summary>
  /// The only progress state; ApplyData replaces it with a new object, so other code should not
  /// hold on to this reference.
  /// </summary>
  private AchievementData a_data = new AchievementData();

  #region Factions order
  [SerializeField]
  private WTIHFaction strom;
  [SerializeField]
  private WTIHFaction vox;
  [SerializeField]
  private WTIHFaction lupal;
  [SerializeField]
  private WTIHFaction velhem;
  [SerializeField]
  private WTIHFaction malima; 
  #endregion

  [SerializeField]
  private Item[] foodItems;

  public void UpdateCraftedItemsCount(int count, string itemName)
  {
    a_data.totalItemsCrafted += count;

    // This is a substring test, so any item whose name contains the text matches, whatever the
    // crafted count.
    if(itemName.Contains("Iron_Nails"))
    {
      GameManager.Instance.TriggerAchievement("ACH_JOKE_NAILS");
    }

    // Only the highest tier reached is triggered on each call, e.g. a total of 260 triggers
    // ACH_CRAFT_250 and not ACH_CRAFT_100.
    if (a_data.totalItemsCrafted >= 500)
    {
      GameManager.Instance.TriggerAchievement("ACH_CRAFT_500");
    }
    else if (a_data.totalItemsCrafted >= 250)
    {
      GameManager.Instance.TriggerAchievement("ACH_CRAFT_250");
    }
    else if (a_data.totalItemsCrafted >= 100)
    {
      GameManager.Instance.TriggerAchievement("ACH_CRAFT_100");
    }
  }

  public void UpdateOrdersCompletedCount(string faction)
  {
    a_data.totalOrdersAccomplished++;

    // Factions are matched by the name of each serialized faction object; a name matching none
    // still adds to the order total.
    if (faction == strom.name)
    {
      a_data.stromOrder = true;
    }
    else if (faction == vox.name)
    {
      a_data.voxOrder = true;
    }
    else if (faction == lupal.name)
    {
      a_data.lupalOrder = true;
    }
    else if (faction == velhem.name)
    {
      a_data.velhemOrder = true;
    }
    else if (faction == malima.name)
    {
      a_data.malimaOrder = true;
    }

    // The five flags are saved, so the village achievement can come from orders spread across
    // sessions.
    if (a_data.stromOrder && a_data.voxOrder && a_data.lupalOrder && a_data.velhemOrder && a_data.malimaOrder)
    {
      GameManager.Instance.TriggerAchievement("ACH_BUSINESS_ORDER_VILLAGE");
    }

    // Same highest-tier-only rule as crafting, e.g. a 60th order triggers ACH_BUSINESS_ORDER_50
    // only.
    if (a_data.totalOrdersAccomplished >= 100)
    {
      GameManager.Instance.TriggerAchievement("ACH_BUSINESS_ORDER_100");
    }
    else if (a_data.totalOrdersAccomplished >= 50)
    {
      GameManager.Instance.TriggerAchievement("ACH_BUSINESS_ORDER_50");
    }
    else if (a_data.totalOrdersAccomplished >= 1)
    {
      GameManager.Instance.TriggerAchievement("ACH_BUSINESS_ORDER_1");
    }
  }

  public void UpdateGoodEpilogueCount()
  {
    a_data.innovationsCompleted++;

    if(a_data.innovationsCompleted >= 4)
    {
      GameManager.Instance.TriggerAchievement("ACH_EPILOGUE_GOOD");
    }
  }

  public void UpdateMiloAchievement()
  {
    a_data.miloPetsPerformed++;
    if(a_data.miloPetsPerformed >= 5)
    {
      GameManager.Instance.TriggerAchievement("ACH_MISC_GOODEST_BOY");
    }
  }

  public void UpdateOxAchievement()
  {
    a_data.oxOutfitsTried++;
    if(a_data.oxOutfitsTried >= 10)
    {
      GameManager.Instance.TriggerAchievement("ACH_MISC_FASHIONISTA");
    }
  }

  public void UpdateIndividualBuildingAchievement(string buildingName)
  {
    switch (buildingName)
    {
      case "4_Gatherer":
        GameManager.Instance.TriggerAchievement("ACH_VILLAGE_BOULDER");
        break;
      case "5_Mage":
        GameManager.Instance.TriggerAchievement("ACH_VILLAGE_ZOSIMUS");
        break;
      case "6_Tavern":
        GameManager.Instance.TriggerAchievement("ACH_VILLAGE_TAVERN");
        break;
      case "7_Adventurer":
        GameManager.Instance.TriggerAchievement("ACH_VILLAGE_ADVENTURER");
        break;
      case "8_Lighthouse":
        GameManager.Instance.TriggerAchievement("ACH_VILLAGE_MATILDA");
        break;
    }
  }

  public void UpdateBuildingsCompleted()
  {
    a_data.buildingsCompleted++;
    
    if(a_data.buildingsCompleted >= 8)
    {
      GameManager.Instance.TriggerAchievement("ACH_VILLAGE_MAX");
    }
  }

  public void UpdateFoodAchievement(Item item)
  {
    if(!foodItems.Contains(item))
    {
      return;
    }
    
    // The database index is stored rather than the Item, so the saved list holds plain ints.
    int index = BlacksmithManager.ItemsDatabase.LookupIndex(item);

    // Eating the same food again is ignored, so only distinct foods count.
    if(a_data.foodIndexEaten.Contains(index))
    {
      return;
    }

    a_data.foodIndexEaten.Add(index);

    // E.g. with 6 food items configured, the sixth distinct food eaten triggers the achievement.
    if(a_data.foodIndexEaten.Count >= foodItems.Length)
    {
      GameManager.Instance.TriggerAchievement("ACH_MISC_FOOD_TASTER");
    }
  }

  #region Saver methods
  public override string RecordData()
  {
    return SaveSystem.Serialize(a_data);
  }

  public override void ApplyData(string s)
  {
    var data = SaveSystem.Deserialize(s, a_data);
    // A null result leaves the current record untouched instead of wiping progress.
    if (data == null) return;

    a_data = data;
  }
  #endregion
}
