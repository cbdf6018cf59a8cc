/*
 * Serializable collector progress: total donated, rewards collected, and donations encoded as a
 * string.
 */
using UnityEngine;

[System.Serializable]
public class CollectorData
{
    public int totalDonated;

    public int rewardsCollected;

    public string encodedDonations;
}
