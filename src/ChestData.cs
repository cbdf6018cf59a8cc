/// <summary>
/// Parallel arrays describing a chest's contents, one index per stored item.
/// </summary>
[System.Serializable]
public class ChestData
{
    public string[] itemName;

    public int[] posX;
    public int[] posY;

    public int[] quality;
    public int[] quantity;
    public float[] durability;
    public bool[] enchanted;
}
