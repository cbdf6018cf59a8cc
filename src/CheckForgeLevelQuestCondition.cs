/*
 * This quest condition passes when the village forge level is at least the required value. It
 * checks once at start and, if that fails, again on every building update and save-data apply
 * until it passes.
 */
using System;
using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class CheckForgeLevelQuestCondition : QuestCondition
{
    [SerializeField] 
    private int requiredForgeLevel = 1;
    
    public override void StartChecking(System.Action trueAction)
    {
        base.StartChecking(trueAction);
        CheckForForgeLevel();
        if (!alreadyTrue)
        {
            BuildingZone.OnUpdatedBuilding += CheckForForgeLevel;
            SaveSystem.saveDataApplied += CheckForForgeLevel;
        }
    }

    public override void StopChecking()
    {
        base.StopChecking();
        BuildingZone.OnUpdatedBuilding -= CheckForForgeLevel;
        SaveSystem.saveDataApplied -= CheckForForgeLevel;
    }

    private void CheckForForgeLevel()
    {
        int forgeLevel = PlayerVillageManager.GetForgeLevel();
        // With the default required level of 1, a forge level of 0 keeps waiting and any level of
        // 1 or more completes.
        if (forgeLevel < requiredForgeLevel)
        {
            return;
        }
        
        // Both handlers are removed first, so a later load or upgrade cannot reach SetTrue again.
        StopChecking();
        SetTrue();
    }
    
    public override string GetEditorName()
    {
        return "Check Forge Level: " + requiredForgeLevel;
    }
}
