/*
 * After the base presence check, shows this villager in a scene whose name contains "Player" once
 * the building reaches levelRequired, and in other scenes only while it hasn't.
 */
using System.Linq;
using UnityEngine;
using PixelCrushers;

public class AdventurerVillager : CheckObjectScenePresence
{
    [SerializeField] protected Building adventurerBuilding;
    [SerializeField] protected int levelRequired;

    public override void CheckPresence()
    {
        base.CheckPresence();

        if (!active) { return; }

        bool enable = PlayerVillageManager.GetExtraBuildingLevel(adventurerBuilding) >= levelRequired;

        gameObject.SetActive(SceneHandler.GetCurrentScene().name.Contains("Player") ? enable : !enable);
    }
}
