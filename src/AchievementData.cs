using System.Collections.Generic;

/// <summary>
/// Counters and per-order flags for achievements.
/// </summary>
[System.Serializable]
public class AchievementData
{
    public int totalItemsCrafted;

    public int totalOrdersAccomplished;

    public bool stromOrder;
    public bool voxOrder;
    public bool lupalOrder;
    public bool velhemOrder;
    public bool malimaOrder;

    public int buildingsCompleted;

    public int innovationsCompleted;

    public int miloPetsPerformed;

    public int oxOutfitsTried;

    /// <summary>
    /// A list rather than an array; starts empty, as a new game has eaten nothing.
    /// </summary>
    public List<int> foodIndexEaten = new List<int>();
}
