/*
 * Holds an energy value between zero and a maximum, and flags exhaustion when the value is at ten
 * percent or less of the maximum. SetEnergy, ModifyEnergy and GettingTired each clamp the value
 * and recompute the flag, so Exhausted follows every change.
 */
using UnityEngine;

public class EnergySystem
{
    private float maxEnergy = 100;
    private float currentEnergy;
    private bool isExhausted;

    public float MaxEnergy { get { return maxEnergy; } set { maxEnergy = value; } }
    public bool Exhausted { get { return isExhausted; } }

    public EnergySystem(float maxEnergy)
    {
        this.maxEnergy = maxEnergy;
        this.currentEnergy = maxEnergy;
    }

    public float CurrentEnergy { get { return currentEnergy; } }

    public float GetEnergyPercentage()
    {
        return currentEnergy / maxEnergy;
    }

    public void SetEnergy(float energy)
    {
        currentEnergy = energy;

        if (currentEnergy < 0)
        {
            currentEnergy = 0;
        }

        else if(currentEnergy > maxEnergy)
        {
            currentEnergy = maxEnergy;
        }

        // With a maximum of 100, an energy of 10 gives 0.1 and counts as exhausted, while 11 does
        // not.
        isExhausted = GetEnergyPercentage() <= 0.1f ? true : false;
    }

    public void ModifyEnergy(float amount)
    {
        currentEnergy += amount;

        if (currentEnergy < 0)
        {
            currentEnergy = 0;
        }

        else if (currentEnergy > maxEnergy)
        {
            currentEnergy = maxEnergy;
        }

        isExhausted = GetEnergyPercentage() <= 0.1f ? true : false;
    }

    public void GettingTired(float tirednessRate)
    {
        // The rate is per second because it is scaled by frame time. Only the lower bound is
        // clamped, because a non-negative rate can only lower the value.
        currentEnergy -= (tirednessRate * Time.deltaTime);

        if(currentEnergy < 0)
        {
            currentEnergy = 0;
        }

        isExhausted = GetEnergyPercentage() <= 0.1f ? true : false;
    }
}
