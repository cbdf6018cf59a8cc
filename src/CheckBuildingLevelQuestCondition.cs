/*
 * This quest condition becomes true once PlayerVillageManager reports an extra building level for
 * the chosen building at or above the required level. It checks at start. Only if that fails does
 * it recheck on every building update and every save-data apply, removing both handlers when it
 * stops.
 */
using System;
using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class CheckBuildingLevelQuestCondition : QuestCondition
{
    [SerializeField] 
    private int requiredLevel = 1;
    
    [SerializeField] 
    private Building buildingToCheck;
    
    public override void StartChecking(System.Action trueAction)
    {
        base.StartChecking(trueAction);
        CheckForLevel();
        if (!alreadyTrue)
        {
            BuildingZone.OnUpdatedBuilding += CheckForLevel;
            SaveSystem.saveDataApplied += CheckForLevel;
        }
    }

    public override void StopChecking()
    {
        base.StopChecking();
        BuildingZone.OnUpdatedBuilding -= CheckForLevel;
        SaveSystem.saveDataApplied -= CheckForLevel;
    }

    private void CheckForLevel()
    {
        int buildingLevel = PlayerVillageManager.GetExtraBuildingLevel(buildingToCheck);
        // For example, with requiredLevel 2 a level of 1 keeps waiting, while 2 or 3 passes.
        if (buildingLevel < requiredLevel)
        {
            return;
        }
        
        // Removing the handlers before SetTrue keeps later building or load events from reaching
        // this check again.
        StopChecking();
        SetTrue();
    }
    
    public override string GetEditorName()
    {
        return "Check " + buildingToCheck.name + " Level: " + requiredLevel;
    }
}
