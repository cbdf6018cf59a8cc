/*
 * This quest condition becomes true once PlayerPawn.CheckCart accepts the configured upgrade name,
 * rechecking on each cart update event until then.
 */
using System;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class CheckCartUpgradeQuestCondition : QuestCondition
{
    [SerializeField] 
    private string requiredCartUpgrade;
    
    public override void StartChecking(System.Action trueAction)
    {
        base.StartChecking(trueAction);
        CheckForCartUpgrade();
        if (!alreadyTrue)
        {
            CartUpgradeUI.OnCartUpdated += CheckForCartUpgrade;
        }
    }

    public override void StopChecking()
    {
        base.StopChecking();
        CartUpgradeUI.OnCartUpdated -= CheckForCartUpgrade;
    }

    private void CheckForCartUpgrade()
    {
        // A null or empty upgrade name skips the cart check, so the condition succeeds on its
        // first check.
        if (!string.IsNullOrEmpty(requiredCartUpgrade))
        {
            if (!PlayerPawn.CheckCart(requiredCartUpgrade))
            {
                return;
            }
        }
        
        // Unsubscribing from OnCartUpdated first means no later cart update can reach this check.
        StopChecking();
        SetTrue();
    }
    
    public override string GetEditorName()
    {
        return "Check Cart has " + requiredCartUpgrade;
    }
}
