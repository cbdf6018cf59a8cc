/*
 * Serializable record of a zone's linked building, its level, and the branches built, stored as a
 * string.
 */
using UnityEngine;

[System.Serializable]
public class BuildingZoneData
{
    public string linkedBuildingName;
    public int linkedBuildingLevel;
    public string branchesBuilt;
}
