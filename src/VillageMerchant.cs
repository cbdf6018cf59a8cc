/*
 * A merchant whose stock list depends on its village building zone's level and branches.
 * GenerateItems finds the zone, picks the matching stock entry into possibleItems, then runs the
 * normal generation.
 */
using UnityEngine;

public class VillageMerchant : Merchant
{
    [Header("Player Merchant")]
    [SerializeField]
    private MerchantVillageStock[] possibleStocksPerLevel;

    [SerializeField]
    private Building linkedBuilding;
    private BuildingZone zone;

    protected override void GenerateItems()
    {
        if (zone == null)
        {
            SetZone();
        }

        if (zone == null)
        {
            Debug.Log("Zone is still null despite trying to find it");
            // Stock is left as it was when no zone can be found.
            return;
        }

        // Later qualifying entries overwrite earlier ones. Example: entries for levels 1, 2 and 3
        // with zone level 2 end on level 2's items. If no entry qualifies, the existing
        // possibleItems stay.
        for (int i = 0; i < possibleStocksPerLevel.Length; i++)
        {
            MerchantVillageStock stock = possibleStocksPerLevel[i];
            bool levelAccess = zone.BuildingLevel >= stock.levelRequired;
            // An empty branch name needs no branch; otherwise the zone must list that branch as
            // built.
            bool branchAccess = string.IsNullOrEmpty(stock.branchRequired) || zone.branchesBuilt != null && zone.branchesBuilt.Contains(stock.branchRequired);
            if (levelAccess && branchAccess)
            {
                possibleItems = stock.possibleItems;
            }
        }
        base.GenerateItems();
    }

    private void SetZone()
    {
        if (PlayerVillageManager.Village == null)
        {
            return;
        }

        if (linkedBuilding == null) //not a door
        {
            // Without a linked building, the zone is searched upward starting at the parent
            // transform.
            zone = transform.parent.GetComponentInParent<BuildingZone>();
            return;
        }

        foreach (BuildingZone z in PlayerVillageManager.Village.Zones)
        {
            if (z.LinkedBuilding == linkedBuilding)
            {
                zone = z;
                break;
            }
        }
    }
}

[System.Serializable]
public class MerchantVillageStock
{
    public int levelRequired;
    public string branchRequired;
    public ItemQuantityCombo[] possibleItems;
}
