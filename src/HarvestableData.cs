/// <summary>
/// Serializable harvestable state: health, whether it was gathered, and the day of gathering.
/// </summary>
[System.Serializable]
public class HarvestableData
{
    public int health;
    public bool wasGathered;
    public int dayGathered;
}
