/*
 * Assets for one upgrade step of a building, giving its level, optional branch, the required
 * renown level, the cost and an unlock condition, plus the serializable cost type.
 */
using PixelCrushers;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Building", menuName = "Building/Upgrade")]
public class BuildingUpgrade : CodexElement
{
    public Building building;
    public int buildingLevel;
    public string branchCode;
    public int levelRequired;

    [Space]
    public MaterialCost upgradeCost;

    [Space]
    [TextArea]
    public string requiredCondition = "";
}

[System.Serializable]
public class MaterialCost
{
    public int coinAmount;
    public List<ItemQuantityCombo> itemsRequired;

    public MaterialCost()
    {
        coinAmount = 0;
        itemsRequired = new List<ItemQuantityCombo>();
    }
}
