/*
 * Rebuilds this domain's entity list from its children. Each UnlockableObject below it, inactive
 * ones included, first updates its scene presence. The active QuestEntity children then become the
 * domain's entities.
 */
using System.Linq;
using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class PlayerQuestDomain : QuestDomain
{
    private void OnEnable()
    {
        SaveSystem.saveDataApplied += SetEntities;
        
        // In the editor the list is also built on enable, without waiting for save data.
        if (Application.isEditor)
        {
            SetEntities();
        }
    }

    private void OnDisable()
    {
        SaveSystem.saveDataApplied -= SetEntities;
    }

    private void SetEntities()
    {
        var potentialEntities = GetComponentsInChildren<UnlockableObject>(true);
        foreach (var entity in potentialEntities)
        {
            entity.CheckPresenceInScene();
        }
        entities = GetComponentsInChildren<QuestEntity>().ToList();
    }
}
