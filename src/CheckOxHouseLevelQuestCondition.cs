/*
 * This quest condition completes once PlayerVillageManager reports an ox house level at or above
 * the required level. It checks at start and then on building updates and save-data applies until
 * it passes.
 */
using System;
using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class CheckOxHouseLevelQuestCondition : QuestCondition
{
    [SerializeField] 
    private int requiredLevel = 1;
    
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
        var oxHouseLevel = PlayerVillageManager.GetOxHouseLevel();
        // With requiredLevel 1, level 0 returns early, while level 1 or higher unsubscribes and
        // sets the condition true.
        if (oxHouseLevel < requiredLevel)
        {
            return;
        }
        
        StopChecking();
        SetTrue();
    }
    
    public override string GetEditorName()
    {
        // The editor label names this ox house check Stables.
        return "Check Stables Level: " + requiredLevel;
    }
}
