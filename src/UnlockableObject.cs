/*
 * Shows or hides the object from the level of its parent building zone, or of a connected building
 * when there is no zone, plus an optional built branch. The check runs on enable in scenes whose
 * name contains "Player" and after save data is applied.
 */
using PixelCrushers;
using UnityEngine;

public class UnlockableObject : MonoBehaviour
{
    private BuildingZone zone;
    
    [SerializeField] private int requiredLevel;
    [SerializeField] private int maxLevel;
    [SerializeField] private bool exactLevel;
    
    [Space]
    [SerializeField] private string requiredBranch;
    
    [Space]
    [SerializeField] private Building connectedBuilding;


    protected virtual void OnEnable()
    {
        SaveSystem.saveDataApplied += CheckPresenceInScene;
        if ( SceneHandler.GetCurrentScene().name.Contains("Player"))
        {
            CheckPresenceInScene();
        }
    }
    

    protected virtual void OnDisable()
    {
        SaveSystem.saveDataApplied -= CheckPresenceInScene;
    }

    public virtual void CheckPresenceInScene()
    {
        if (!zone)
        {
            zone = GetComponentInParent<BuildingZone>();
        }

        // With neither a zone nor a connected building there is no level to read, so the object is
        // hidden.
        if (!zone && !connectedBuilding)
        {
            Debug.Log("Zone is still null even after trying to get it when checking for " + gameObject.name);
            gameObject.SetActive(false);
            return;
        }

        int lvl = zone ? zone.BuildingLevel : GetConnectedBuildingLevel();

        // With exactLevel and requiredLevel 2, the object shows only at level 2. Otherwise a
        // maxLevel of 0 or less means there is no upper bound. With requiredLevel 1 and maxLevel
        // 3, it shows at levels 1 and 2.
        bool showItem =  exactLevel ? lvl == requiredLevel :
            (!exactLevel && maxLevel <= 0 && lvl >= requiredLevel) ||
            (!exactLevel && lvl >= requiredLevel && lvl < maxLevel);

        // A branch can only be checked through a zone, so a set branch with only a connected
        // building always hides the object.
        bool isRequiredBranch = string.IsNullOrEmpty(requiredBranch) ||
                                (zone != null && zone.branchesBuilt.Contains(requiredBranch));
        // Hiding runs OnDisable, which unsubscribes, so later save loads won't re-show this
        // object.
        gameObject.SetActive(showItem && isRequiredBranch);
    }

    private int GetConnectedBuildingLevel()
    {
        // Checks are made in order, so a name containing both "Player" and "Forge" reads the
        // player house level.
        if (connectedBuilding.name.Contains("Player"))
        {
            return PlayerVillageManager.GetPlayerHouseLevel();
        }
        if (connectedBuilding.name.Contains("Forge"))
        {
            return PlayerVillageManager.GetForgeLevel();
        }
        if (connectedBuilding.name.Contains("Ox"))
        {
            return PlayerVillageManager.GetOxHouseLevel();
        }
        return PlayerVillageManager.GetExtraBuildingLevel(connectedBuilding);
    }
}
