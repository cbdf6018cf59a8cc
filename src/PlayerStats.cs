/*
 * Tracks the player's level, XP, energy and a shared set of status effects, and applies them to
 * energy drain, max energy, coin amounts and craft quality. Each LateUpdate drains energy over
 * time and from poison through SpendEnergy, which raises the static energy events and starts a
 * pass-out at zero. OnEnable registers Lua functions and message listeners, and OnDisable removes
 * them. ActiveStatuses, AcquiredSkills and blockTiredness feed the static calculators, which read
 * the instance through GameManager.Instance.PlayerStats. Completed quests arrive through OnMessage
 * and update recaps, achievements and counters.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerStats : MonoBehaviour, IMessageHandler
{
    protected EnergySystem energy;
    [Header("Leveling")]
    [SerializeField] int currentLevel;
    [SerializeField] int currentXP;

    [Header("Energy Settings")]
    [SerializeField] float maxMinutesUntilNoEnergy;
    [SerializeField] bool blockTirednessWhenUsing;
    [SerializeField] bool blockTirednessDuringDialogue;
    bool blockTiredness;

    [Space]
    [SerializeField] Sprite energyIcon;

    [Header("For Debug Only")]
    [SerializeField] float poisonedLevel;
    [SerializeField] Item councilTableRecipe;

    public int CurrentLevel { get => currentLevel; set => currentLevel = value; }
    public int CurrentXP { get => currentXP; set => currentXP = value; }

    /// <summary>
    /// With these constants, XpToLevelUp gives 100 at level 0 (log(1) is 0) and (int)(100 + 50 * ln
    /// 2) = 134 at level 1.
    /// </summary>
    const double base_xp = 100;
    const double scaling_factor = 50;
    public static readonly int MaxLevel = 300;
    public static int XpToLevelUp(int currentLevel)
    {
        // Multiplication binds tighter than the addition, so the result is base_xp + (level * 50 *
        // ln(level + 1)), cut toward zero by the int cast.
        return (int)(base_xp + (currentLevel * scaling_factor) 
            * Math.Log(currentLevel + 1));
    }
    public float PoisonedLevel { get => poisonedLevel; set => poisonedLevel = value; }

    public string RenownTitle
    {
        get
        {
            // Every three levels share one localization key. Level 7 gives key "Renown_2" with
            // suffix ToRoman(7 % 3 + 1) = ToRoman(2), so the suffix value cycles through 1..3.
            int titleCatIdx = Mathf.FloorToInt(CurrentLevel / 3f);
            // At MaxLevel (300) the key is "Renown_100" and no suffix is added.
            if (CurrentLevel == MaxLevel)
            {
                return DialogueManager.GetLocalizedText("Renown_" + titleCatIdx);
            }
            return DialogueManager.GetLocalizedText("Renown_" + titleCatIdx) + " "
                + WTIHDialogueUI.ToRoman((CurrentLevel % 3) + 1);
        }
    }


    public static event NewEnergyAmount OnNewEnergyAmount;
    public delegate void NewEnergyAmount();

    public static event ExhaustedValueChanged OnExhaustedValueChanged;
    public delegate void ExhaustedValueChanged();

    public EnergySystem Energy { get => energy; }

    /// <summary>
    /// Starts the energy system at 100. SetMaxEnergy later recomputes the maximum from skills and
    /// statuses.
    /// </summary>
    protected void Awake()
    {
        energy = new EnergySystem(100);
    }

    void LateUpdate()
    {
        // Runs the time-based drain first, then the poison drain. Both go through SpendEnergy
        // without alerts.
        NaturalTirednessExpenditure();
        PoisonedExpenditure();
    }

    void OnEnable()
    {
        // The lambdas only supply MethodInfo for Lua to call with its own arguments. The literal
        // values in them are never used.
        Lua.RegisterFunction("SetEnergyPercentage", this, SymbolExtensions.GetMethodInfo(() => 
            SetEnergyPercentage(0, false, false)));
        Lua.RegisterFunction("CheckRenown", this, SymbolExtensions.GetMethodInfo(() =>
            CheckRenown(0)));
        Lua.RegisterFunction("ActivateStatusEffect", this, SymbolExtensions.GetMethodInfo(() =>
            ActivateAllStatusEffect(true)));
        MessageSystem.AddListener(this, "Increase Renown", string.Empty);
        MessageSystem.AddListener(this, "Quest State Changed", string.Empty);
    }

    void OnDisable()
    {
        Lua.UnregisterFunction("SetEnergyPercentage");
        Lua.UnregisterFunction("CheckRenown");
        Lua.UnregisterFunction("ActivateStatusEffect");
        // Removes the listeners for both messages added in OnEnable.
        MessageSystem.RemoveListener(this);
    }

    void NaturalTirednessExpenditure()
    {
        if (Time.timeScale == 0 || PlayerController.Instance == null 
            || UIManager.Instance.DailyRecap.gameObject.activeInHierarchy
            || UIManager.Instance != null && UIManager.Instance.State != UIManager.UIState.NONE) return;

        // Energy does not drain in the Intro scene, or in a Dungeon scene while the player sprite
        // is on the "Inside" sorting layer.
        var currentSceneName = SceneHandler.GetCurrentScene().name;

        if (currentSceneName.Contains("Dungeon") && PlayerController.Instance.SpriteRenderer.sortingLayerName == "Inside" 
            || currentSceneName.Contains("Intro"))
            return;

        // Reads the pawn's state when a PlayerPawn exists and falls back to the controller's state
        // otherwise.
        CharacterController2D.State characterState = PlayerPawn.Instance != null 
            ? PlayerPawn.Instance.State 
            : PlayerController.Instance.CharacterState;
        if (characterState == CharacterController2D.State.DEAD
            || characterState == CharacterController2D.State.BLOCKED
            || characterState == CharacterController2D.State.USING && blockTirednessWhenUsing
            || characterState == CharacterController2D.State.CONVERSATION && blockTirednessDuringDialogue) return;

        // The rate is energy per second, so scaling by deltaTime makes the drain independent of
        // frame rate.
        float q = GetTirednessRate(maxMinutesUntilNoEnergy);
        SpendEnergy(q * Time.deltaTime, false);
    }

    void PoisonedExpenditure()
    {
        if (DialogueManager.IsConversationActive ||
            UIManager.Instance != null && UIManager.Instance.State != UIManager.UIState.NONE) return;

        // Poison decays by 0.05 per second unless the cactus-fruit flag is set. A full level of 1
        // falls below the 0.2 threshold after 16 seconds.
        if (!TilesAction.AteCactusFruit)
            poisonedLevel = Mathf.Clamp(poisonedLevel - 0.05f * Time.deltaTime, 0, 1);

        if (poisonedLevel < 0.2f) return;
        // While poisoned at 0.2 or more, energy drains at a flat 2 per second on top of the
        // tiredness drain.
        SpendEnergy(2 * Time.deltaTime, false);
    }

    public void SetMaxEnergy(int amount)
    {
        // Each ENERGY_MAX skill level adds 5. For example, 100 at level 2 becomes 110.
        if (GameManager.Instance.PlayerStats.AcquiredSkills.ContainsKey(SkillType.ENERGY_MAX))
        {
            var level = GameManager.Instance.PlayerStats.AcquiredSkills[SkillType.ENERGY_MAX];
            amount += EnergyMaxIncrease * level;
        }
        
        if (ActiveStatuses.ContainsKey(StatusEffect.Energy))
        {
            var value = ActiveStatuses[StatusEffect.Energy];
            if (value != 0)
            {
                // Any nonzero Energy status scales the skill-adjusted value. Because RoundToInt
                // rounds halves to even, 110 becomes 82 (82.5) when negative and 138 (137.5) when
                // positive.
                amount = Mathf.RoundToInt(value < 0 ? amount * 0.75f : amount * 1.25f);
            }
        }
        
        energy.MaxEnergy = amount;
    }

    public void RecoverEnergy(float q) 
    { 
        Energy.ModifyEnergy(q);
        if (OnExhaustedValueChanged != null) OnExhaustedValueChanged();
        if (OnNewEnergyAmount != null) OnNewEnergyAmount();
    }

    public void SpendEnergy(float q, bool withAlert = true) 
    { 
        Energy.ModifyEnergy(-q);
        if (withAlert) WorldUIManager.Instance.AddAlertToShow(("-" + q.ToString()), energyIcon, Alert.AlertType.NEUTRAL);
        // Passes out only once. The PassingOut check stops repeated calls while energy stays at or
        // below zero on later frames.
        if (Energy.CurrentEnergy <= 0 && !PassOutSystem.PassingOut) PassOutSystem.PassOut();
        if (OnExhaustedValueChanged != null) OnExhaustedValueChanged();
        if (OnNewEnergyAmount != null) OnNewEnergyAmount();
    }

    /// <param name="percentage">value between 0 and 1</param>
    public void SetEnergyPercentage(float percentage, bool animateUI = false, bool blockTiredness = false) 
    { 
        // The percentage is applied to the current maximum, so 0.5 with a maximum of 110 sets 55.
        Energy.SetEnergy(percentage * Energy.MaxEnergy);
        if (Energy.CurrentEnergy <= 0 && !PassOutSystem.PassingOut) PassOutSystem.PassOut();
        if (animateUI && OnNewEnergyAmount != null) OnNewEnergyAmount();
        else UIManager.Instance.InSceneHUD.SetEnergy(true);
        // Every call overwrites the tiredness block, so a default call clears a block set earlier.
        this.blockTiredness = blockTiredness;
    }

    public void BlockTiredness(bool block)
    {
        blockTiredness = block;
    }
    
    /// <summary>
    /// Maps each acquired skill to its level. The energy calculators read ENERGY_MAX and
    /// ENERGY_TIME from it.
    /// </summary>
    public Dictionary<SkillType, int> AcquiredSkills = new Dictionary<SkillType, int>();
    public enum SkillType
    {
        SMELTER_BULLSEYE,
        SMELTER_SPEED,
        ANVIL_LIFE,
        GRINDSTONE_LIFE,
        GRINDSTONE_TIME,
        ENERGY_MAX,
        ENERGY_TIME,
        GOLD_MERCHANT_BUY,
        GOLD_MERCHANT_SELL,
        GOLD_ORDERS
    }

    public static readonly float SmelterSpeedIncrease  = 3.2f;
    public static readonly float SmelterBullseyeIncrease  = 20f;
    public static readonly float GrindstoneTimeIncrease  = 10;
    public static readonly int EnergyMaxIncrease  = 5;
    public static readonly float EnergyTimeIncrease  = 100;
    public static readonly float MerchantPercentageModificator = 10;
    public static readonly float OrdersPercentageModificator = 10;
    
    public void OnMessage(MessageArgs messageArgs)
    {
        if (messageArgs.message == "Quest State Changed" && !QuestMachine.isLoadingGame)
        {
            // Handles only transitions into Successful where the first value is null and no game
            // is loading.
            if (messageArgs.values[0] == null 
                && (QuestState)messageArgs.values[1] == QuestState.Successful)
            {
                var quest = QuestMachine.GetQuestInstance(messageArgs.parameter);
                if (quest != null)
                {
                    // Quests whose group contains "order" in any letter case count as orders.
                    // Their counter is increased, and they are removed from the journal.
                    if (quest.group.value.ToLower().Contains("order"))
                    {
                        var ordersCompleted = DialogueLua.GetVariable("OrdersCompleted").asInt;
                        DialogueLua.SetVariable("OrdersCompleted", ordersCompleted + 1);
                        MessageSystem.SendMessage(this, "Completed", "Order");
                        GameManager.Instance.AchievementTracker.UpdateOrdersCompletedCount(quest.labels[6].value);
                        PlayerController.Instance.QuestJournal.DeleteQuest(quest);
                        DailyRecap.AddRecapEntry(RecapCategory.RecapType.Orders);
                    }
                    else
                    {
                        DailyRecap.AddRecapEntry(RecapCategory.RecapType.Quests);
                        MessageSystem.SendMessage(this, "Completed", "Quest");
                        UIManager.Instance.AchievementWindow.AddAchievementToShow(
                            DialogueManager.GetLocalizedText("Quest_Completed_Text"), quest.title.value);
                    }
                }
            }

            // Grants the council table recipe once all four talk nodes of the CouncilTable quest
            // are True, unless its schematic is already discovered. This check runs on every quest
            // state change.
            if (QuestMachine.GetQuestNodeState("CouncilTable", "Talk to Bradford") == QuestNodeState.True &&
                QuestMachine.GetQuestNodeState("CouncilTable", "Talk to Francis") == QuestNodeState.True &&
                QuestMachine.GetQuestNodeState("CouncilTable", "Talk to Francoise") == QuestNodeState.True &&
                QuestMachine.GetQuestNodeState("CouncilTable", "Talk to Philip") == QuestNodeState.True)
            {
                if (!councilTableRecipe.schematicItem.Discovered)
                {
                    GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(councilTableRecipe, 1, 0);
                }
            }
        }
    }
    
    /// <summary>
    /// Compares the level, not XP, against the requirement. The parameter is a double so Lua can
    /// pass its numbers.
    /// </summary>
    public bool CheckRenown(double requirement)
    {
        return CurrentLevel >= requirement;
    }
    
    /// <summary>
    /// Lowers XP only, floored at 0. The level never drops.
    /// </summary>
    public void ApplyRenownPenalty(int penalty)
    {
        CurrentXP -= penalty;
        if (CurrentXP < 0) CurrentXP = 0;
    }
    
    public static event StatusChanged OnStatusChanged;
    public delegate void StatusChanged();

    /// <summary>
    /// Static and shared by all instances. Values are -1 (malus), 0 (none) or +1 (bonus) once
    /// clamped.
    /// </summary>
    public static Dictionary<StatusEffect, int> ActiveStatuses = new Dictionary<StatusEffect, int>();
    
    public enum StatusEffect
    {
        Money,
        Energy,
        CraftQuality,
        Tiredness,
    };

    public Sprite[] bonusesSprites;
    public Sprite[] malusesSprites;
    
    /// <summary>
    /// A negative activation leaves Tiredness untouched. Only a positive one changes all four
    /// effects.
    /// </summary>
    public void ActivateAllStatusEffect(bool positive)
    {
        ModifyStatusEffect(StatusEffect.Money, positive ? 1 : -1, false);
        ModifyStatusEffect(StatusEffect.Energy, positive ? 1 : -1, false);
        ModifyStatusEffect(StatusEffect.CraftQuality, positive ? 1 : -1, false);
        if (positive)
        {
            ModifyStatusEffect(StatusEffect.Tiredness, 1, false);
        }
    }
    public static void ModifyStatusEffect(StatusEffect effect, int impact, bool withAlert = false)
    {
        if (ActiveStatuses.ContainsKey(effect))
        {
            var value = ActiveStatuses[effect];
            // Changes to an existing entry are clamped to -1..1, so +1 then +1 stays 1 and +1 then
            // -1 goes back to 0. A first entry stores the impact unclamped.
            value = Mathf.Clamp(value + impact, -1, 1);
            ActiveStatuses[effect] = value;
        }
        else
        {
            ActiveStatuses.Add(effect, impact);
        }

        if (effect == StatusEffect.Energy)
        {
            // Recomputes max energy from a base of 100 so the new Energy status takes effect
            // immediately.
            GameManager.Instance.PlayerStats.SetMaxEnergy(100);
        }
        
        if (withAlert)
        {
            var isMalus = impact < 0;
            var ordinal= (int)effect;
            var playerStats = GameManager.Instance.PlayerStats;
            // The enum ordinal indexes the sprite arrays, so the arrays must follow the
            // StatusEffect order. Out-of-range ordinals skip the alert.
            if (ordinal < (isMalus ? playerStats.malusesSprites.Length : playerStats.bonusesSprites.Length))
            {
               if (impact == 0)
               {
                   WorldUIManager.Instance.AddAlertToShow("-", playerStats.malusesSprites[ordinal], Alert.AlertType.POSITIVE);
               }
               else
               {
                   WorldUIManager.Instance.AddAlertToShow(
                       "", isMalus ? playerStats.malusesSprites[ordinal] : playerStats.bonusesSprites[ordinal],
                       isMalus ? Alert.AlertType.NEGATIVE : Alert.AlertType.POSITIVE);
               } 
            }
        }
        
        OnStatusChanged?.Invoke();
    }
    
    public static void RemoveStatusEffects()
    {
        // Replaces the dictionary instead of clearing it, so any reference to the old dictionary
        // keeps the old statuses.
        ActiveStatuses = new Dictionary<StatusEffect, int>();
        OnStatusChanged?.Invoke();
    }
    
    public static int GetCraftedQuality(int result)
    {
        // A nonzero CraftQuality status overrides the result entirely. Otherwise the result is
        // reduced to its sign: -5 gives -1, 0 gives 0 and 3 gives +1.
        if (ActiveStatuses.ContainsKey(StatusEffect.CraftQuality)
            && ActiveStatuses[StatusEffect.CraftQuality] != 0)
        {
            return ActiveStatuses[StatusEffect.CraftQuality];
        }

        if (result < 0)
        {
            return -1;
        }
        if (result > 0)
        {
            return +1;
        }

        return 0;
    }
    public static int GetCoinAmount(int coin)
    {
        var percentage = 0.1f;
        if (ActiveStatuses.ContainsKey(StatusEffect.Money) &&
            ActiveStatuses[StatusEffect.Money] != 0)
        {
            // Each status step shifts coins by 10%. 50 coins give 55 with a bonus and 45 with a
            // malus.
            return Mathf.RoundToInt(coin + coin * percentage * ActiveStatuses[StatusEffect.Money]);
        }

        return coin;
    }

    public static float GetTirednessRate(float minutesUntilNoEnergy)
    {
        if (GameManager.Instance.PlayerStats.blockTiredness)
        {
            return 0;
        }
        
        // Each ENERGY_TIME level adds 100 minutes before energy runs out.
        if (GameManager.Instance.PlayerStats.AcquiredSkills.ContainsKey(SkillType.ENERGY_TIME))
        {
            var level = GameManager.Instance.PlayerStats.AcquiredSkills[SkillType.ENERGY_TIME];
            minutesUntilNoEnergy += EnergyTimeIncrease * level;
        }

        // Energy per second to drain 100 units in the given minutes. 20 minutes plus one skill
        // level gives 120 minutes, so 100 / 7200 is about 0.0139 per second.
        var initialRate = (100f / (minutesUntilNoEnergy * 60));
        if (ActiveStatuses.ContainsKey(StatusEffect.Tiredness) &&
            ActiveStatuses[StatusEffect.Tiredness] != 0)
        {
            // A Tiredness bonus halves the drain, and a malus raises it by half.
            return ActiveStatuses[StatusEffect.Tiredness] >= 0 ? initialRate * 0.5f : initialRate * 1.5f;
        }

        return initialRate;
    }
    
    public static void ResetStatus()
    {
        // Unlike RemoveStatusEffects, this raises no OnStatusChanged event and refreshes the HUD
        // status display directly.
        ActiveStatuses = new Dictionary<StatusEffect, int>();
        UIManager.Instance.InSceneHUD.UpdateStatusDisplay();
    }
}
