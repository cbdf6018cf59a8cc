/// <summary>
/// Serializable blacksmith progress: learned designs, discovered items and buildings, the equipped
/// cart, its upgrades, and smelter contents.
/// </summary>
[System.Serializable]
public class BlacksmithData
{
    public string[] designsLearnedName;
    public string[] itemsDiscoveredName;
    public string[] buildingsDiscoveredName;
    public string equippedCartName;
    public string cartUpgrades;

    public string itemInSmelterName;
    public string itemOutSmelterName;
    public int itemInSmelterCount;
    public int itemOutSmelterCount;
}
