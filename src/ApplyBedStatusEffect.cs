using UnityEngine;

/// <summary>
/// Used to set the bed animation and the effects of the bed in the player house.
/// </summary>
public class ApplyBedStatusEffect : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Only runs in scenes whose name contains "Player".
        if (!SceneHandler.GetCurrentScene().name.Contains("Player"))
        {
            return;
        }
        
        // Checks if the player has upgraded their house.
        bool isPlayerVillage = PlayerVillageManager.Village != null;

        // The bonus effects need house level 2 or more in the village, or "Improved_Gear" in the
        // cart elsewhere.
        if ((isPlayerVillage && PlayerVillageManager.GetPlayerHouseLevel() >= 2) || (!isPlayerVillage && PlayerPawn.CheckCart("Improved_Gear")))
        {
            PlayerStats.ModifyStatusEffect(PlayerStats.StatusEffect.Energy, 1, false);
            PlayerStats.ModifyStatusEffect(PlayerStats.StatusEffect.Tiredness, 1, false);
        }

        // Energy is always reset to a full 100, whether or not there is an upgrade.
        GameManager.Instance.PlayerStats.SetMaxEnergy(100);
        GameManager.Instance.PlayerStats.SetEnergyPercentage(1f, false, false);
        PassOutSystem.PassingOut = false;
    }
}
