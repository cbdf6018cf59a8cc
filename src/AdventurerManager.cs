/*
 * Keeps one live manager that spawns adventurer NPCs and tracks each adventurer's expedition state
 * in a static dictionary keyed by prefab name, so the state outlives any single manager. Start,
 * CheckPresence and every building update rebuild the roster, spawning entries only up to the
 * guild's extra building level. An entry that already exists keeps its data and only gets a new
 * agent. During the day, LateUpdate settles expeditions whose return day has come by rolling
 * against the stored success rate, then paying rewards or clearing gear.
 * AdventurerInfo.SetSuccessRate reads the live Instance, so it needs a manager to be present.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class AdventurerManager : RecruitableVillager
{
    /// <summary>
    /// Set in OnEnable; a second manager that gets enabled destroys its own object and leaves this
    /// reference alone.
    /// </summary>
    public static AdventurerManager Instance;

    [SerializeField] private Adventurer[] possibleAdventurers;

    /// <summary>
    /// Indexed by item level in SetSuccessRate; a level past the end uses the last entry.
    /// </summary>
    [SerializeField] private int[] powerPerItemLevel;
    public int[] PowerPerItemLevel { get { return powerPerItemLevel; } }

    [SerializeField] private int consumablePowerBonus;
    public int ConsumablePowerBonus { get { return consumablePowerBonus; } }

    /// <summary>
    /// Keys are prefab names, and nothing here ever removes a key, so an adventurer's equipment,
    /// timer and rewards persist across manager lifetimes.
    /// </summary>
    public static Dictionary<string, AdventurerInfo> AdventurerInfos;

    /// <summary>
    /// Indexed by rank; with maximumPowerPerRank it forms the power band that SetSuccessRate maps
    /// onto 0..1.
    /// </summary>
    [SerializeField] private float[] minimumPowerPerRank;
    public float[] MinimumPowerPerRank { get { return minimumPowerPerRank; } }

    [SerializeField] private float[] maximumPowerPerRank;
    public float[] MaximumPowerPerRank { get { return maximumPowerPerRank; } }

    /// <summary>
    /// Also caps how many entries of possibleAdventurers get spawned.
    /// </summary>
    public static int AdventurerGuildLevel = 0;

    protected override void OnEnable()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        base.OnEnable();
    }

    protected override void Start()
    {
        base.Start();

        SetAdventurers();
        BuildingZone.OnUpdatedBuilding += SetAdventurers;
    }

    protected override void OnDisable()
    {
        // A duplicate never registered anything, so it leaves the live manager untouched.
        if (Instance != this) { return; }

        base.OnDisable();

        Instance = null;

        BuildingZone.OnUpdatedBuilding -= SetAdventurers;
    }

    public override void CheckPresence()
    {
        base.CheckPresence();

        SetAdventurers();
    }

    private void SetAdventurers()
    {
        AdventurerGuildLevel = PlayerVillageManager.GetExtraBuildingLevel(requiredBuilding);

        if (AdventurerInfos == null)
        {
            AdventurerInfos = new Dictionary<string, AdventurerInfo>();
        }

        for (int i = 0; i < possibleAdventurers.Length; i++)
        {
            // Example: guild level 2 handles entries 0 and 1 only; level 0 handles none, though
            // the dictionary is still created.
            if (i >= AdventurerGuildLevel) { break; }

            string adventurerName = possibleAdventurers[i].Prefab.name;
            // An entry whose agent is still alive is skipped, so repeated calls don't spawn
            // duplicates; a destroyed agent compares equal to null in Unity, so after a scene
            // change the entry respawns.
            if (AdventurerInfos.ContainsKey(adventurerName) && AdventurerInfos[adventurerName].LinkedAgent != null) { continue; }

            GameObject newAdventurer = null;
            // Outside the player's village nothing is spawned; the entry is still created, or
            // kept, with a null agent.
            if (PlayerVillageManager.Village != null)
            {
                BuildingZone adventurerGuildZone = transform.parent.GetComponentInParent<BuildingZone>();
                newAdventurer = Instantiate(possibleAdventurers[i].Prefab, adventurerGuildZone.transform.position, Quaternion.identity, PlayerVillageManager.Village.VillagersParent);
                // Instantiate adds "(Clone)" to the name, so the name is reset to keep it equal to
                // the dictionary key.
                newAdventurer.name = possibleAdventurers[i].Prefab.name;
            }

            if (AdventurerInfos.ContainsKey(adventurerName))
            {
                // Existing data keeps its equipment, rewards and return day; only the agent link
                // is replaced.
                AdventurerInfos[adventurerName].LinkedAgent = PlayerVillageManager.Village == null ? null : newAdventurer.GetComponent<NPCAgent>();

                // An adventurer who is away is moved to the x of the first LEAVE usable and held
                // there until LateUpdate calls ReturnToPassive.
                if (AdventurerInfos[adventurerName].Adventuring && PlayerVillageManager.Village != null)
                {
                    AIUsable leaveTownMarker = AIUsable.AIUsables.FirstOrDefault(x => x.Type == AIUsable.UsableType.LEAVE);
                    newAdventurer.transform.position = new Vector3(leaveTownMarker.Position.transform.position.x, newAdventurer.transform.position.y, newAdventurer.transform.position.z);
                    AdventurerInfos[adventurerName].LinkedAgent.WaitAtTarget(leaveTownMarker.Position);
                }

            }
            else
            {
                // A new entry starts with six empty slots, no return day and a success rate of -1.
                AdventurerInfos.Add(adventurerName, new AdventurerInfo(newAdventurer == null ? null : newAdventurer.GetComponent<NPCAgent>(), possibleAdventurers[i].BasePower));
            }
        }
    }

    private void LateUpdate()
    {
        // Settlement only happens from hour 8 through hour 21.
        if (TimeManager.Instance.TimeOfDay < 8 || TimeManager.Instance.TimeOfDay > 21) { return; }

        foreach (KeyValuePair<string, AdventurerInfo> elem in AdventurerInfos)
        {
            if (!elem.Value.Adventuring || GameManager.Instance.DayOfTheWeek != elem.Value.DayToReturn) { continue; }

            if (elem.Value.LinkedAgent != null) { elem.Value.LinkedAgent.ReturnToPassive(); }

            elem.Value.Adventuring = false;
            elem.Value.DayToReturn = -1;

            // Random.value lies in [0,1], so a rate of 0.7 needs a roll of at least 0.3. A rate of
            // 1 always succeeds. A rate left at -1 needs a roll of at least 2, so it always fails.
            bool success = Random.value >= 1 - elem.Value.CurrentSuccessRate;
            // Slots 1 and 2 are emptied whatever the outcome; the other slots are kept unless the
            // expedition fails.
            elem.Value.CurrentEquipment[1] = elem.Value.CurrentEquipment[2] = null;

            if (success)
            {
                string text = DialogueLua.GetLocalizedActorField(elem.Key, "Display Name").asString;

                if (string.IsNullOrEmpty(text))
                {
                    // ToTitleCase leaves all-caps words unchanged, hence the ToLower; a key
                    // "ROGUE" becomes "Rogue".
                    text = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(elem.Key.ToLower());
                }

                text += ": +";

                Sprite rewardSprite = null;
                if (elem.Value.CoinReward > 0)
                {
                    text += elem.Value.CoinReward.ToString();

                    rewardSprite = GameManager.Instance.PlayerInventory.CoinSprite;
                    GameManager.Instance.PlayerInventory.ChangeCoinAmount(elem.Value.CoinReward, false, false);

                    WorldUIManager.Instance.AddAlertToShow(text, rewardSprite, Alert.AlertType.POSITIVE);
                }

                if (elem.Value.RenownReward > 0)
                {
                    // This appends to the same text as the coin alert. When both rewards are paid,
                    // the second alert shows coins and renown together and reuses the coin sprite;
                    // without coins the sprite is null.
                    text += elem.Value.RenownReward.ToString() + DialogueManager.GetLocalizedText("Renown_Reward");

                    int maxRenown = PlayerStats.XpToLevelUp(GameManager.Instance.PlayerStats.CurrentLevel);
                    // Renown is added as XP and clamped to the current level's threshold, so one
                    // reward can't spill into the next level.
                    GameManager.Instance.PlayerStats.CurrentXP = Mathf.Clamp(GameManager.Instance.PlayerStats.CurrentXP + elem.Value.RenownReward, 0, maxRenown);

                    WorldUIManager.Instance.AddAlertToShow(text, rewardSprite, Alert.AlertType.POSITIVE);
                }

                if (elem.Value.MaterialReward != null)
                {
                    Mailbox.EnqueueMail(elem.Value.MaterialReward);
                }
            }
            else
            {
                int currentEquipmentLength = elem.Value.CurrentEquipment.Length;
                // A failed expedition loses all gear: it gets a fresh empty array of the same
                // length.
                elem.Value.CurrentEquipment = new Item[currentEquipmentLength];
            }

            // Rewards are zeroed after each settlement, so the next expedition starts from
            // nothing.
            elem.Value.CoinReward = 0;
            elem.Value.RenownReward = 0;
            elem.Value.MaterialReward = null;
        }
    }
}

[System.Serializable]
public class AdventurerInfo
{
    public Item[] CurrentEquipment;
    public bool Adventuring;
    public int DayToReturn;
    public int BasePower;
    public float CurrentSuccessRate;
    public Item MaterialReward;
    public int CoinReward;
    public int RenownReward;
    public NPCAgent LinkedAgent;

    public AdventurerInfo(NPCAgent agent, int powerLevel)
    {
        // SetSuccessRate sums every non-null slot of these six.
        CurrentEquipment = new Item[6];
        Adventuring = false;
        DayToReturn = -1;
        // Stays -1 until SetSuccessRate runs.
        CurrentSuccessRate = -1;
        BasePower = powerLevel;
        LinkedAgent = agent;
    }

    /// <summary>
    /// rankIndex must be valid in both the minimum and maximum power arrays. Example: base 10, plus
    /// a two-handed item of level 2 with powerPerItemLevel[2] = 5 (10), plus a consumable bonus of
    /// 3, gives 23. With a band of 20..40 the rate is (23-20)/20 = 0.15.
    /// </summary>
    public void SetSuccessRate(int rankIndex)
    {
        float adventurerPower = BasePower;

        foreach (Item item in CurrentEquipment)
        {
            if (item == null) { continue; }

            if (item.itemType == Item.ItemType.CONSUMABLE)
            {
                adventurerPower += AdventurerManager.Instance.ConsumablePowerBonus;
            }
            else
            {
                float itemPower = AdventurerManager.Instance.PowerPerItemLevel[Mathf.Clamp(item.itemLevel, 0, AdventurerManager.Instance.PowerPerItemLevel.Length - 1)];

                // Two-handed items count double, and any other item whose name contains "Knife"
                // counts half; the two-handed test runs first.
                if (item.IsTwoHanded())
                {
                    itemPower *= 2;
                }
                else if (item.name.Contains("Knife"))
                {
                    itemPower *= 0.5f;
                }

                adventurerPower += itemPower;
            }
        }

        // Power below the rank minimum gives 0, and power at or above the maximum gives 1.
        CurrentSuccessRate = Mathf.Clamp((adventurerPower - AdventurerManager.Instance.MinimumPowerPerRank[rankIndex]) / (AdventurerManager.Instance.MaximumPowerPerRank[rankIndex] - AdventurerManager.Instance.MinimumPowerPerRank[rankIndex]), 0, 1);
    }
}

[System.Serializable]
public class Adventurer
{
    public GameObject Prefab;
    public int BasePower;
}
