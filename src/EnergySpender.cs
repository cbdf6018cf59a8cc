using UnityEngine;

/// <summary>
/// Automatically spends energy in a minigame.
/// </summary>
public class EnergySpender : MonoBehaviour
{
    [SerializeField] private float energyExpenditure;
    [SerializeField] private float failureModifier;

    /// <summary>
    /// Spends energy.
    /// </summary>
    /// <param name="failure">Whether the player failed the minigame (spend more energy).</param>
    public void SpendEnergy(bool failure = false)
    {
        if (failure)
        {
            // On failure the cost is multiplied: for example 10 energy with a modifier of 1.5
            // spends 15.
            GameManager.Instance.PlayerStats.SpendEnergy(energyExpenditure * failureModifier, true);
        }
        else
        {
            GameManager.Instance.PlayerStats.SpendEnergy(energyExpenditure, true);
        }
    }
}
