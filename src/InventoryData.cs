/// <summary>
/// Serializable inventory stored as parallel arrays, one index per item, plus discovered items,
/// coins, mail items and donated item indices.
/// </summary>
[System.Serializable]
public class InventoryData
{
    public string[] itemName;

    public bool[] inASlot;
    public int[] posX;
    public int[] posY;

    public int[] quantity;
    public float[] durability;
    public int[] qualityIndex;
    public bool[] enchantedItems;

    public string encodedDiscoveredItems;
    public int coinAmount;

    public string[] mailItemName;
    public int[] mailItemQuantity;

    public int[] itemIndexDonated;
}
