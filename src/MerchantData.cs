/// <summary>
/// Serializable merchant stock: the day it was generated, plus item names with matching quantities.
/// </summary>
[System.Serializable]
public class MerchantData
{
    public int lastDayGenerated;

    public string[] itemNames;
    public int[] quantities;
}
