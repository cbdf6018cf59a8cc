/*
 * Sends the gatherer away for a day to collect a resource named by dialogue, then mails the haul.
 * StartGatheringResource stores the start day and the goal in statics, and LateUpdate checks them
 * every frame. Once the day has changed and the hour is past 8, SendResourcesToPlayer picks the
 * list matching the goal, scales it by the hut level and clears the state. In the player's village
 * the agent is also parked at a fixed out-of-bounds point while away and sent back on return.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using System.Linq;
using UnityEngine;

public class Gatherer : RecruitableVillager
{
    /// <summary>
    /// Empty means the gatherer isn't out; GetProperResult matches it by substring.
    /// </summary>
    public static string Goal = "";

    [Header("Gatherer")]
    [SerializeField] private int randomRange = 3;
    [SerializeField] private float mediumModifier = 3f;
    [SerializeField] private float heavyModifier = 5f;

    /// <summary>
    /// Day of the week the trip began, or -1 when idle.
    /// </summary>
    public static int DayLeft = -1;

    [Space]
    [SerializeField] private ItemQuantityCombo[] ironSteel;
    [SerializeField] private ItemQuantityCombo[] glass;
    [SerializeField] private ItemQuantityCombo[] ammolite;
    [SerializeField] private ItemQuantityCombo[] obsidian;

    private NPCAgent npcAgent;
    private BuildingZone gathererHut;
    private GameObject outOfBondsPosition;

    protected override void OnEnable()
    {
        base.OnEnable();

        if (npcAgent == null)
        {
            npcAgent = GetComponent<NPCAgent>();
        }

        // The empty string only lets GetMethodInfo resolve the method; Lua supplies the real
        // argument when it calls it.
        Lua.RegisterFunction("GatherResource", this, SymbolExtensions.GetMethodInfo(() => StartGatheringResource("")));
        Lua.RegisterFunction("GathererLevel", this, SymbolExtensions.GetMethodInfo(() => GetGathererLevel()));

        if (PlayerVillageManager.Village == null) { return; }

        // Created on each enable in the village and destroyed in OnDisable.
        outOfBondsPosition = new GameObject("Miner's Out Of Bounds Pos");
        outOfBondsPosition.transform.position = new Vector3(-5, 0, 0);

        // A goal that survived a scene load means the gatherer is still away, so it is parked
        // again at once.
        if (!string.IsNullOrEmpty(Goal))
        {
            npcAgent.Interactable.gameObject.SetActive(false);
            npcAgent.transform.position = outOfBondsPosition.transform.position;
            npcAgent.WaitAtTarget(outOfBondsPosition);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (outOfBondsPosition != null) { Destroy(outOfBondsPosition); }

        Lua.UnregisterFunction("GatherResource");
        Lua.UnregisterFunction("GathererLevel");
    }

    private void StartGatheringResource(string resourceName)
    {
        DayLeft = GameManager.Instance.DayOfTheWeek;
        Goal = resourceName;

        if (PlayerVillageManager.Village == null) { return; }

        npcAgent.WaitAtTarget(outOfBondsPosition);
        npcAgent.Interactable.gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        // Only the day of the week is compared, so a trip started on day 3 comes back on day 4
        // once the hour passes 8.
        if (DayLeft == GameManager.Instance.DayOfTheWeek || TimeManager.Instance.TimeOfDay <= 8 || DayLeft == -1 || string.IsNullOrEmpty(Goal)) { return; }

        SendResourcesToPlayer();

        if (PlayerVillageManager.Village == null) { return; }

        npcAgent.ReturnToPassive();
        npcAgent.Interactable.gameObject.SetActive(true);
    }

    private void SendResourcesToPlayer()
    {
        float resultModifier;

        // Level 4 and above uses heavyModifier, levels 2 to 3 use mediumModifier, and levels 0 to
        // 1 get no scaling.
        switch (GetGathererLevel())
        {
            case > 3:
                resultModifier = heavyModifier;
                break;
            case > 1:
                resultModifier = mediumModifier;
                break;
            default:
                resultModifier = 1f;
                break;
        }

        foreach (ItemQuantityCombo resource in GetProperResult())
        {
            // Example: quantity 4 with modifier 3 gives 12; Random.Range on ints excludes the
            // upper bound, so with range 3 the mail holds 9 to 14. A small base is raised to at
            // least one.
            int quantity = Mathf.RoundToInt(resultModifier * resource.quantity);
            Mailbox.EnqueueMail(resource.item, Mathf.Max(1, Random.Range(quantity - randomRange, quantity + randomRange)));
        }

        Goal = "";
        DayLeft = -1;
    }

    private ItemQuantityCombo[] GetProperResult()
    {
        // The checks run in order, so a goal naming both "Obsidian" and "Glass" yields obsidian;
        // an unmatched goal gets ironSteel.
        if (Goal.Contains("Obsidian"))
        {
            return obsidian;
        }
        
        if (Goal.Contains("Glass"))
        {
            return glass;
        }
        
        if (Goal.Contains("Ammolite"))
        {
            return ammolite;
        }
        
        return ironSteel;
    }

    private int GetGathererLevel()
    {
        return PlayerVillageManager.GetExtraBuildingLevel(requiredBuilding);
    }
}
