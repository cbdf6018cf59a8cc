/*
 * After the base presence check, a villager tied to a building shows in scenes whose name contains
 * Player only once that building's level is above zero. Elsewhere it shows only until then.
 */
using System;
using UnityEngine;

public class RecruitableVillager : CheckObjectScenePresence
{
    [SerializeField] protected Building requiredBuilding = default;
    public override void CheckPresence()
    {
        base.CheckPresence();
        if (requiredBuilding != null)
        {
            bool activation = PlayerVillageManager.GetExtraBuildingLevel(requiredBuilding) > 0;
            gameObject.SetActive(SceneHandler.GetCurrentScene().name.Contains("Player") ? activation : !activation);
        }
    }
}
