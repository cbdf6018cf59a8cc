/*
 * Drives the adventurer guild window. The left side picks an adventurer and shows their portrait
 * and equipment slots. The right side picks a quest type (0 material, 1 coin, 2 renown) and a
 * rank, then shows the reward and the success rate. OpenUI resets both pages and works out the
 * highest rank allowed, and FirstFrameSetup paints the first adventurer. Child buttons call back
 * into UpdatePaintedAdventurer, ChangePage and SetNewEquipmentForAdventurer, and each of these
 * ends by refreshing the right panel. SendAdventurerOnQuest writes the chosen quest into the
 * shared AdventurerManager record and closes the window.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using PixelCrushers.DialogueSystem;
using DG.Tweening;
using Elendow.SpritedowAnimator;
using FMODUnity;

public class AdventurerGuildUI : SimpleUIWindow
{
    /// <summary>
    /// FMOD events; each one is played only when assigned, checked through IsNull before every
    /// PlayOneShot.
    /// </summary>
    [SerializeField] private EventReference OnHighlightSFX;
    [SerializeField] private EventReference OnSetEquipmentSFX;
    [SerializeField] private EventReference OnChangePageSFX;
    [SerializeField] private EventReference OnSendOnQuestSFX;

    [Header("Left Section")]
    [SerializeField] private AdventurerButton[] adventurerButtons;
    [SerializeField] private Color unavailableColor;

    [Space]
    [SerializeField] private TextMeshProUGUI npcName;
    [SerializeField] private UIAnimator npcImage;

    [Space]
    [SerializeField] private EquipmentSlot[] equipmentSlots;

    [Header("Right Section")]
    [SerializeField] private int[] coinRewardPerRank;
    [SerializeField] private int[] renownRewardPerRank;

    [Space]
    [SerializeField] private TextMeshProUGUI uiTitle;
    [SerializeField] private TextMeshProUGUI rankTitle;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private TextMeshProUGUI equipHint;
    [SerializeField] private Transform typeParent;
    [SerializeField] private Transform rankParent;

    [Space]
    [SerializeField] private TextMeshProUGUI successRate;
    [SerializeField] private TextMeshProUGUI rewardText;
    [SerializeField] private TextMeshProUGUI sendOnQuestText;
    [SerializeField] private Button sendOnQuestButton;

    [Space]
    [SerializeField] private Building adventurerBuilding;

    /// <summary>
    /// Key into AdventurerManager.AdventurerInfos, matched against the GameObject names of the
    /// adventurer buttons; it stays null until the first paint or right-panel refresh.
    /// </summary>
    private string selectedAdventurerKey;

    /// <summary>
    /// typeIndex picks the quest type page and rankIndex the rank page; OpenUI resets both to 0.
    /// </summary>
    private int typeIndex;
    private int rankIndex;
    private int maxRankUnlocked;

    /// <summary>
    /// The last selected UI object, used to restore focus when it is lost and to detect selection
    /// changes for the highlight sound.
    /// </summary>
    private GameObject lastGameObject;

    private Item lastItemReward;
    private int lastQuantityReward;

    private RectTransform npcRect;

    public Color UnavailableColor => unavailableColor;
    public string SelectedAdventurerKey => selectedAdventurerKey;
    public int MaxRankUnlocked => maxRankUnlocked;
    public int RankIndex => rankIndex;
    public int TypeIndex => typeIndex;
    public AdventurerButton[] AdventurerButtons => adventurerButtons;
    public Selectable CurrentTypeButton => typeParent.GetChild(typeIndex).GetComponent<Selectable>();
    /// <summary>
    /// Rank buttons start at child 1 of rankParent, so rank 0 maps to child 1 and child 0 is
    /// skipped.
    /// </summary>
    public Selectable CurrentRankButton => rankParent.GetChild(rankIndex + 1).GetComponent<Selectable>();

    public override void OpenUI()
    {
        typeIndex = 0;
        rankIndex = 0;
        lastGameObject = null;

        int additionalLevel = PlayerVillageManager.GetExtraBuildingLevel(adventurerBuilding);
        // With one extra building level this gives 2, so ranks 0 and 1 are open, since rank
        // setters compare index < MaxRankUnlocked. The result never drops below 1 and never
        // exceeds the number of renown reward entries.
        maxRankUnlocked = Mathf.Clamp(additionalLevel + 1, 1, renownRewardPerRank.Length);

        rankTitle.text = DialogueManager.GetLocalizedText("Adventurer_Quest_Rank_Title");
        uiTitle.text = DialogueManager.GetLocalizedText("Adventurer_Quest_UI_Title");
        sendOnQuestText.text = DialogueManager.GetLocalizedText("Adventurer_Quest_Start_Button");

        UpdateAdventurerButtons();

        base.OpenUI();
    }

    public override void FirstFrameSetup()
    {
        if (!firstFrame)
            return;

        // The forced paint bypasses the same-key and known-key checks, so the portrait and slots
        // are drawn on open. It also sets the key to the first button's name, so the next line
        // selects that first button.
        UpdatePaintedAdventurer(adventurerButtons[0].name, adventurerButtons[0].AvailableEquipmentSlots, true);
        SelectAppropriateAdventurerButton();

        UpdateRightUI();
        base.FirstFrameSetup();
    }

    public override bool PerformSetupAfterAnimation()
    {
        return true;
    }

    protected override void OpenAnimation()
    {
        VerticalSlideDown(transform as RectTransform, true);
    }

    protected override void CloseAnimation()
    {
        VerticalSlideUp(transform as RectTransform, false);
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        // When nothing is selected, focus goes back to the last selected object, or falls back to
        // the current adventurer's button.
        if (EventSystem.current.currentSelectedGameObject == null)
        {
            if (lastGameObject != null)
                EventSystem.current.SetSelectedGameObject(lastGameObject);
            else
                SelectAppropriateAdventurerButton();
        }

        if (EventSystem.current.currentSelectedGameObject != null &&
            lastGameObject != EventSystem.current.currentSelectedGameObject)
        {
            // A highlight sound plays on each selection move, except for the first selection after
            // opening and moves away from a type or rank button, which rely on ChangePage's page
            // sound instead.
            if (lastGameObject != null && !OnHighlightSFX.IsNull &&
                lastGameObject.GetComponent<AdventurerQuestSetter>() == null)
                RuntimeManager.PlayOneShot(OnHighlightSFX);

            lastGameObject = EventSystem.current.currentSelectedGameObject;
        }

        // This is rewired every frame while the send button has focus, so that Up leads to
        // whichever rank button is currently chosen.
        if (EventSystem.current.currentSelectedGameObject == sendOnQuestButton.gameObject)
        {
            Navigation nav = sendOnQuestButton.navigation;
            nav.selectOnDown = null;
            nav.selectOnUp = CurrentRankButton;
            nav.selectOnLeft = sendOnQuestButton.navigation.selectOnLeft;
            nav.selectOnRight = sendOnQuestButton.navigation.selectOnRight;

            sendOnQuestButton.navigation = nav;
        }
    }

    public void ChangePage(int index, bool changeRank)
    {
        // Re-selecting the page already shown is ignored, so no sound plays and the panel is not
        // rebuilt.
        if ((changeRank && rankIndex == index) || (!changeRank && typeIndex == index))
            return;

        if (changeRank)
            rankIndex = index;
        else
            typeIndex = index;

        if (!OnChangePageSFX.IsNull)
            RuntimeManager.PlayOneShot(OnChangePageSFX);

        UpdateRightUI();
    }

    private void UpdateAdventurerButtons()
    {
        foreach (AdventurerButton adventurer in adventurerButtons)
            adventurer.Set(this);
    }

    private void SelectAppropriateAdventurerButton()
    {
        // Defaults to the first button when no button's name equals the stored key.
        GameObject selectedObject = adventurerButtons[0].gameObject;
        foreach (AdventurerButton adventurerButton in adventurerButtons)
        {
            if (adventurerButton.name == selectedAdventurerKey)
            {
                selectedObject = adventurerButton.gameObject;
                break;
            }
        }

        EventSystem.current.SetSelectedGameObject(selectedObject);
    }

    public void UpdatePaintedAdventurer(string adventurerKey, EquipmentSlot[] availableEquipmentSlots, bool forced = false)
    {
        // Unforced calls skip the repaint when this adventurer is already shown, and ignore keys
        // missing from AdventurerManager.AdventurerInfos.
        if (!forced)
        {
            if (selectedAdventurerKey == adventurerKey)
                return;

            if (!AdventurerManager.AdventurerInfos.ContainsKey(adventurerKey))
                return;
        }

        selectedAdventurerKey = adventurerKey;
        npcName.text = WTIHSubtitleUIPanel.CapitalizeCharacterName(adventurerKey, false);

        // Example: the key "Old Knight" plays the animation "ADVENTURER_UI_OLD_KNIGHT".
        string npcKey = "ADVENTURER_UI_" + adventurerKey.ToUpper().Replace(" ", "_");
        npcImage.Play(npcKey);

        if (npcRect == null)
            npcRect = npcImage.GetComponent<RectTransform>();

        // The portrait is sized to six times the sprite's pixel rect; for example, a 32x48 sprite
        // becomes 192x288.
        npcRect.sizeDelta = npcImage.ImageRenderer.sprite.rect.size * 6f;

        foreach (EquipmentSlot slot in equipmentSlots)
        {
            // A slot is usable only while the adventurer is not away and the slot appears in the
            // list passed in. The stored equipment array is passed by reference, so the slot works
            // on the adventurer's record directly.
            slot.UpdateButton(!AdventurerManager.AdventurerInfos[selectedAdventurerKey].Adventuring &&
                              availableEquipmentSlots.Contains(slot),
                              ref AdventurerManager.AdventurerInfos[selectedAdventurerKey].CurrentEquipment);
        }

        UpdateRightUI();
    }

    public void SendAdventurerOnQuest()
    {
        // Does nothing without data, for an unknown key, or when the adventurer is already away.
        if (AdventurerManager.AdventurerInfos == null ||
            !AdventurerManager.AdventurerInfos.ContainsKey(selectedAdventurerKey) ||
            AdventurerManager.AdventurerInfos[selectedAdventurerKey].Adventuring)
            return;

        AdventurerInfo info = AdventurerManager.AdventurerInfos[selectedAdventurerKey];

        info.Adventuring = true;
        // The rank sets the trip length: the return day is rank+1 days ahead, wrapped to the week.
        // Example: day 5, rank 2 and a 7-day week give (5+3)%7 = 1.
        info.DayToReturn = (GameManager.Instance.DayOfTheWeek + rankIndex + 1) % TimeManager.Instance.daysPerWeek;
        // Only the reward that matches the quest type is set and the others are zeroed or nulled,
        // so type 0 yields a material, type 1 coins and type 2 renown.
        info.CoinReward = typeIndex == 1 ? coinRewardPerRank[Mathf.Clamp(rankIndex, 0, coinRewardPerRank.Length)] : 0;
        info.RenownReward = typeIndex == 2 ? renownRewardPerRank[Mathf.Clamp(rankIndex, 0, renownRewardPerRank.Length)] : 0;
        info.MaterialReward = typeIndex == 0 ? GetMaterialRewardByRank() : null;

        if (PlayerVillageManager.Village != null)
        {
            // In the village, the adventurer's agent is sent to wait at the first usable of type
            // LEAVE.
            AIUsable leaveUsable = AIUsable.AIUsables.FirstOrDefault(x => x.Type == AIUsable.UsableType.LEAVE);
            AdventurerManager.AdventurerInfos[selectedAdventurerKey].LinkedAgent.WaitAtTarget(leaveUsable.Position);
        }

        if (!OnSendOnQuestSFX.IsNull)
            RuntimeManager.PlayOneShot(OnSendOnQuestSFX);

        // Buttons are refreshed after Adventuring is set, so they read the new state.
        UpdateAdventurerButtons();

        // Any running window tween is killed before the close slide starts and focus is cleared.
        // Closing is then set directly instead of going through CloseUI.
        animationSequence?.Kill();
        EventSystem.current.SetSelectedGameObject(null);

        CloseAnimation();
        Closing = true;
    }

    public void SetNewEquipmentForAdventurer(int slot, ItemObject item)
    {
        // A null item unequips the slot. Otherwise one unit is taken from the stack; for example,
        // a stack of 1 drops to 0 and the ItemObject is removed from the inventory.
        if (item != null)
        {
            item.stackQuantity--;
            if (item.stackQuantity <= 0)
                GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(item, 0);
        }

        // Whatever was in the slot goes back to the player as one unit before it is overwritten,
        // so swapping returns the old item.
        Item possibleOldItemEquipped = AdventurerManager.AdventurerInfos[selectedAdventurerKey].CurrentEquipment[slot];
        if (possibleOldItemEquipped != null)
        {
            GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(possibleOldItemEquipped, 1, 0, -1, false, false);
        }

        AdventurerManager.AdventurerInfos[selectedAdventurerKey].CurrentEquipment[slot] = item != null ? item.itemSO : null;

        if (!OnSetEquipmentSFX.IsNull)
            RuntimeManager.PlayOneShot(OnSetEquipmentSFX);

        UpdateRightUI();
    }

    private void UpdateRightUI()
    {
        // The description key is built from the type, for example
        // "Adventurer_Quest_Type_1_Description" for coin quests.
        descriptionText.text = DialogueManager.GetLocalizedText("Adventurer_Quest_Type_" + typeIndex + "_Description");
        equipHint.text = DialogueManager.GetLocalizedText("Adventuring_Success_Hint_Text");

        switch (typeIndex)
        {
            case 1:
                string coinString = DialogueManager.GetLocalizedText("Coin_Reward") + " ";
                // Appends one plus per rank: rank 0 shows only the label, while rank 2 adds "++".
                for (int i = rankIndex; i > 0; i--)
                    coinString += "+";
                rewardText.text = coinString;
                break;
            case 2:
                string renownString = DialogueManager.GetLocalizedText("Renown_Reward") + " ";
                for (int i = rankIndex; i > 0; i--)
                    renownString += "+";
                rewardText.text = renownString;
                break;
            default:
                // Material quests, type 0 and any other value, use a per-rank item-reward text.
                rewardText.text = DialogueManager.GetLocalizedText("Item_Reward_Rank_" + rankIndex);
                break;
        }

        // Falls back to the first adventurer when none has been painted yet.
        if (selectedAdventurerKey == null)
            selectedAdventurerKey = adventurerButtons[0].name;

        // The success rate is recomputed for the chosen rank and shown as a rounded percentage
        // after the localized label; for example, 0.756 becomes "76%".
        AdventurerManager.AdventurerInfos[selectedAdventurerKey].SetSuccessRate(rankIndex);
        successRate.text = DialogueManager.GetLocalizedText("Success_Rate_Text") + Mathf.RoundToInt(AdventurerManager.AdventurerInfos[selectedAdventurerKey].CurrentSuccessRate * 100) + "%";
    }

    private Item GetMaterialRewardByRank()
    {
        // Each rank narrows rewards to items whose names contain one material word: rank 0 Steel,
        // 1 Damascus, 2 Ammolite, 3 Obsidian.
        string materialRestriction = rankIndex switch
        {
            1 => "Damascus",
            2 => "Ammolite",
            3 => "Obsidian",
            _ => "Steel"
        };

        // From rank 4 up, the reward comes from BlacksmithManager.GetUsefulRecipe instead of the
        // name filter.
        if (rankIndex >= 4)
            return BlacksmithManager.GetUsefulRecipe("");

        // Only axes, pickaxes, blades, hammers and equipment qualify.
        Item[] possibleItemsOnThisRank = BlacksmithManager.ItemsDatabase.Items.Where(x => x.name.Contains(materialRestriction) &&
                                                                                          (x.itemType == Item.ItemType.AXE || x.itemType == Item.ItemType.PICKAXE || 
                                                                                           x.itemType == Item.ItemType.BLADE || x.itemType == Item.ItemType.HAMMER ||
                                                                                           x.itemType == Item.ItemType.EQUIPMENT)).ToArray();

        // Random.Range with ints excludes the upper bound, so each matching item is equally
        // likely.
        return possibleItemsOnThisRank[UnityEngine.Random.Range(0, possibleItemsOnThisRank.Length)];
    }
}
