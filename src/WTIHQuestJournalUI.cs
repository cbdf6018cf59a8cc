/*
 * A Quest Machine journal window that also acts as an IUIWindow. It lists every quest in one
 * container: active main quests first, then other active quests, then the same two groups for
 * non-active quests. Repainting fills the details side with one of three views. It shows character
 * status when the status button is selected or no quest is chosen, order details for procedurally
 * generated quests, and otherwise journal node texts. Opening and closing toggle the journal, set
 * UIManager's window and state, and slide the panel with DOTween. When the opening slide
 * completes, it chooses the first selected button.
 */
using UnityEngine;
using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using PixelCrushers.DialogueSystem;

public class WTIHQuestJournalUI : UnityUIQuestJournalUI, IUIWindow
{
    /// <summary>
    /// The value of mainQuestsGroup is what marks a quest as main when the list is ordered.
    /// </summary>
    public PixelCrushers.StringField mainQuestsGroup;
    public PixelCrushers.StringField sideQuestsGroup;
    public PixelCrushers.StringField timedOrdersGroup;

    [Space, SerializeField] private TextMeshProUGUI questsTitle;
    [SerializeField] private TextMeshProUGUI detailsTitle;

    [Space,SerializeField] private ScrollRect questList;
    [SerializeField] private Transform upperBoundary;
    [SerializeField] private Transform lowerBoundary;

    [Header("Quests Details"), SerializeField] private TextMeshProUGUI completeNodeTextTemplate;
    [SerializeField] private TextMeshProUGUI activeNodeTextTemplate;

    [Header("Orders Details"), SerializeField] private Transform orderDetails;

    [SerializeField] private TextMeshProUGUI orderTask;
    [SerializeField] private Image customerPicture;
    [SerializeField] private Image villageStamp;
    [SerializeField] private Image itemRequested;
    [SerializeField] private TextMeshProUGUI itemQuantityRequested;
    [SerializeField] private TextMeshProUGUI rewardsTitle;
    [SerializeField] private Transform resourceRewardParent;
    [SerializeField] private Transform coinRewardParent;
    [SerializeField] private Image resourceImage;

    [Header("Status Details"), SerializeField] private TextMeshProUGUI characterStatusButtonText;
    [SerializeField] private Transform statusDetails;
    [SerializeField] private GameObject statusButton;
    [SerializeField] private Image characterPortrait;
    [SerializeField] private Sprite regularPortrait;
    [SerializeField] private Sprite exhaustedPortrait;
    [SerializeField] private TextMeshProUGUI playerName;
    [SerializeField] private TextMeshProUGUI renown;
    [SerializeField] private Image experienceBarFill;
    [SerializeField] private Transform activeStatuses;
    [SerializeField] private GameObject activeStatusTemplate;

    [SerializeField] private TextMeshProUGUI activeStatusesText;
    [SerializeField] private TextMeshProUGUI noActiveStatusesText;

    [Header("SFX"), SerializeField] private EventReference OnOpenSFX;
    [SerializeField] private EventReference OnCloseSFX;

    private Sequence animationSequence;
    /// <summary>
    /// The resting position that the slide-down targets and that the slide-up restores once it
    /// finishes.
    /// </summary>
    private Vector2 defaultAnchoredPos;


    public virtual bool CanBeCanceled() { return true; }

    protected override void AddQuestsToUI(List<string> groupNames, int numGroupless)
    {
        // The group arguments are not used: every quest in the journal goes into the single
        // selection container.
        List<Quest> quests = new(questJournal.questList);

        AddQuestsToUI(quests, string.Empty, questSelectionContentContainer);
    }

    protected override void AddQuestsToUI(List<Quest> quests, string requiredGroupName, RectTransform container)
    {
        // Both passes with onlyAddActive set to true run first, so active quests, main ones
        // leading, head the list; the requiredGroupName argument here is not used.
        AddQuestsToUI(quests, mainQuestsGroup.value, container, true);

        AddQuestsToUI(quests, null, container, true);

        // With onlyAddActive false, these two passes add non-active main quests and then every
        // other non-active quest.
        AddQuestsToUI(quests, mainQuestsGroup.value, container, false);
        AddQuestsToUI(quests, null, container, false);
    }

    protected override void AddQuestsToUI(List<Quest> quests, string requiredGroupName, RectTransform container, bool onlyAddActive)
    {
        foreach (var quest in quests)
        {
            if (quest == null) continue;

            var questState = quest.GetState();
            // With true, only Active quests pass; with false, every state except Active passes, so
            // the two passes never list a quest twice.
            if (onlyAddActive && questState != PixelCrushers.QuestMachine.QuestState.Active) continue;
            if (!onlyAddActive && questState == PixelCrushers.QuestMachine.QuestState.Active) continue;

            var groupName = StringField.GetStringValue(quest.group);
            // An empty or null required group matches any group except the main one, including
            // quests with no group. When required is null, "Side" is added and the main group is
            // skipped, because the main pass already listed it.
            if (groupName == requiredGroupName || (string.IsNullOrEmpty(requiredGroupName) && groupName != mainQuestsGroup.value))
            {
                AddQuestToUI(quest, container);
            }
        }
    }

    protected override void RepaintSelectedQuest()
    {
        // Clear quest details:
        foreach (Transform child in questDetailsContentContainer)
        {
            // Note: Here you can substitute your own method for destroying game objects, if desired.
            Destroy(child.gameObject);
        }

        // ShowCharacterStatusDetails instantiates fresh status entries on each repaint, so the old
        // ones are destroyed here to keep them from piling up.
        foreach (Transform child in activeStatuses)
        {
            Destroy(child.gameObject);
        }

        // Display quest:
        if (EventSystem.current.currentSelectedGameObject == statusButton || selectedQuest == null)
        {
            ShowCharacterStatusDetails();
            return;
        }

        // Exactly one of the three detail panels is left visible.
        orderDetails.gameObject.SetActive(selectedQuest.isProcedurallyGenerated);

        questDetailsContentContainer.gameObject.SetActive(!selectedQuest.isProcedurallyGenerated);

        statusDetails.gameObject.SetActive(false);

        if (selectedQuest.isProcedurallyGenerated)
        {
            ShowOrderDetails();
            return;
        }

        ShowQuestDetailsBasedOnHUDs();
    }

    private void ShowCharacterStatusDetails()
    {
        orderDetails.gameObject.SetActive(false);

        questDetailsContentContainer.gameObject.SetActive(false);

        statusDetails.gameObject.SetActive(true);

        characterPortrait.sprite = (GameManager.Instance.PlayerStats.Energy.Exhausted) ? exhaustedPortrait : regularPortrait;
        playerName.text = DialogueLua.GetVariable("PlayerName").asString;
        renown.text = GameManager.Instance.PlayerStats.RenownTitle;
        float currentExperience = GameManager.Instance.PlayerStats.CurrentXP;
        float maxExperience = PlayerStats.XpToLevelUp(GameManager.Instance.PlayerStats.CurrentLevel);
        // A level threshold of zero or less shows a full bar; otherwise the fill is the ratio, so
        // 30 of 120 XP gives 0.25.
        experienceBarFill.fillAmount = (maxExperience <= 0) ? 1 : currentExperience / maxExperience;

        foreach(var status in PlayerStats.ActiveStatuses)
        {
            // Statuses with a value of zero get no entry, which is why the "no active status" text
            // depends on the child count.
            if (status.Value == 0) continue;
            GameObject statusEntry = Instantiate(activeStatusTemplate, activeStatuses);
            statusEntry.GetComponent<StatusEffectListItem>().Set(status.Key, status.Value, false);
        }

        activeStatusesText.text = DialogueManager.GetLocalizedText("Active_Statuses_Title");
        noActiveStatusesText.text = (activeStatuses.childCount <= 0) ? DialogueManager.GetLocalizedText("No_Active_Status_Text") : "";
    }

    private void ShowOrderDetails()
    {
        // Order quests store their data in positional labels: customer name, item name, quantity,
        // coins, resource quantity and resource name. First throws if no NPC has that name, and
        // int.Parse throws on non-numeric text.
        EntityType customer = BlacksmithManager.AllNPCs.First(x => x.name == selectedQuest.labels[0].value);
        Item itemObj = PlayerInventoryManager.GetItemFromName(selectedQuest.labels[1].value);
        int requestedQuantity = int.Parse(selectedQuest.labels[2].value);
        int coinReward = int.Parse(selectedQuest.labels[3].value);
        int resourceRewardQuantity = int.Parse(selectedQuest.labels[4].value);
        string resourceRewardName = selectedQuest.labels[5].value;
        // A resource name containing a comma is not looked up as an item; it is shown later as a
        // recipe reward. An empty name means there is no resource reward.
        Item resourceRewardItem = (!string.IsNullOrEmpty(resourceRewardName) && !resourceRewardName.Contains(",")) ? PlayerInventoryManager.GetItemFromName(resourceRewardName) : null;
        string displayedNPCName = DialogueLua.GetLocalizedActorField(customer.name, "Display Name").asString;
        if (!string.IsNullOrEmpty(displayedNPCName)) displayedNPCName = WTIHSubtitleUIPanel.CapitalizeCharacterName(displayedNPCName);

        // The localized template's {ITEM}, {NPC} and {VILLAGE} placeholders are filled in: a
        // quantity of 3 with an item named Sword gives "3 Sword", and the village text comes from
        // the key formed by the faction name plus "_Name".
        string majorTask = DialogueManager.GetLocalizedText("Quest_Generation_Journal").Replace("{ITEM}", $"{requestedQuantity} {itemObj.objectName}").Replace("{NPC}", displayedNPCName).Replace("{VILLAGE}", DialogueManager.GetLocalizedText($"{customer.faction.name}_Name"));
        itemRequested.sprite = itemObj.artwork;
        itemQuantityRequested.text = $"x{requestedQuantity}";
        orderTask.text = majorTask;
        customerPicture.sprite = customer.image;
        villageStamp.sprite = (customer.faction as WTIHFaction).Stamp;

        rewardsTitle.text = DialogueManager.GetLocalizedText("Quest_Rewards_Title");


        coinRewardParent.gameObject.SetActive(true);
        coinRewardParent.GetComponentInChildren<TextMeshProUGUI>(true).text = $"x{coinReward}";

        // A comma reward uses the inventory's recipe sprite and has empty quantity text; an item
        // reward shows "x" followed by its quantity.
        bool isReward = resourceRewardName.Contains(",");
        bool isAnyResourceReward = resourceRewardItem != null || isReward;
        resourceRewardParent.gameObject.SetActive(isAnyResourceReward);

        if (!isAnyResourceReward) return;
        resourceImage.sprite = (isReward) ? GameManager.Instance.PlayerInventory.RecipeSprite : resourceRewardItem.artwork;
        TextMeshProUGUI quantityText = resourceRewardParent.GetComponentInChildren<TextMeshProUGUI>(true);
        quantityText.text = (isReward) ? "" : $"x{resourceRewardQuantity}";
        // The quantity label is hidden for quantities of 1 or less, whatever text it holds.
        quantityText.gameObject.SetActive(resourceRewardQuantity > 1);
    }

    private void ShowQuestDetailsBasedOnHUDs()
    {
        List<KeyValuePair<StringField, QuestNodeState>> orderedNodes = new();

        // For each journal node, every text of its Active-state content is paired with the node's
        // current state, whatever that state is.
        for (int i = 0; i < selectedQuest.nodeList.Count; i++)
        {
            QuestNode node = selectedQuest.nodeList[i];

            if (node.nodeType != QuestNodeType.Journal) continue;

            List<QuestContentSet> contentSets = QuestStateInfo.GetStateInfo(node.stateInfoList, QuestNodeState.Active).categorizedContentList;

            foreach(QuestContentSet contentSet in contentSets)
            {
                foreach(QuestContent content in contentSet.contentList)
                {
                    orderedNodes.Add(new KeyValuePair<StringField, QuestNodeState>(content.originalText, node.GetState()));
                }
            }
        }

        // Display order comes from each text's table field ID rather than the node order. Inactive
        // nodes are skipped, True nodes use the complete template, and any other state uses the
        // active template.
        foreach (var content in orderedNodes.OrderBy(content => content.Key.textTableFieldID))
        {
            if (content.Value == QuestNodeState.Inactive) continue;
            var childGO = Instantiate((content.Value == QuestNodeState.True) ? completeNodeTextTemplate.gameObject : activeNodeTextTemplate.gameObject, questDetailsContentContainer);
            childGO.SetActive(true);
            childGO.GetComponent<TextMeshProUGUI>().text = $"- {QuestMachineTags.ReplaceTags(content.Key, selectedQuest)}";
        }
    }

    public void OpenUI()
    {
        // When no PlayerController instance exists, the journal is taken from PlayerPawn; CloseUI
        // uses the same lookup.
        QuestJournal questJournal = PlayerController.Instance == null ? PlayerPawn.Instance.GetComponent<QuestJournal>() : PlayerController.Instance.QuestJournal;

        // Selection monitoring stays off while the journal is open, and CloseUI turns it back on.
        UIPanel.monitorSelection = false;

        questJournal.ToggleJournalUI();

        questsTitle.text = DialogueManager.GetLocalizedText("Quest_List_Title");
        detailsTitle.text = DialogueManager.GetLocalizedText("Quest_Details_Title");
        characterStatusButtonText.text = DialogueManager.GetLocalizedText("Character_Status_Button_Text");

        UIManager.Instance.CurrentWindow = this;
        UIManager.Instance.State = UIManager.UIState.UI;
        // The slide-down's completion calls FirstFrameSetup, so the initial selection happens only
        // once the panel has arrived.
        VerticalSlideDown(transform as RectTransform);

        if (!OnOpenSFX.IsNull) RuntimeManager.PlayOneShot(OnOpenSFX);
    }

    public void CloseUI()
    {
        // The slide-up starts before the journal is toggled off, and it resets the panel's
        // position once it completes.
        VerticalSlideUp(transform as RectTransform); QuestJournal questJournal = PlayerController.Instance == null ? PlayerPawn.Instance.GetComponent<QuestJournal>() : PlayerController.Instance.QuestJournal;

        questJournal.ToggleJournalUI();
        UIPanel.monitorSelection = true;

        UIManager.Instance.CurrentWindow = null;
        UIManager.Instance.State = UIManager.UIState.NONE;

        if (!OnCloseSFX.IsNull) RuntimeManager.PlayOneShot(OnCloseSFX);
    }

    /// <summary>
    /// A public entry point to the protected repaint, for use outside the class hierarchy.
    /// </summary>
    public void RepaintSelectedQuestOnly()
    {
        RepaintSelectedQuest();
    }

    /// <summary>
    /// The interaction handlers do nothing, and the setup and animation queries return fixed
    /// values.
    /// </summary>
    public void MainInteraction(bool start) { }

    public void SecondInteraction(bool start) { }

    public void ThirdInteraction(bool start) { }

    public bool PerformedSetup()
    {
        return true;
    }

    public bool PerformSetupAfterAnimation() { return false; }

    public void FirstFrameSetup()
    {
        QuestButtonUI[] activeQuests = questSelectionContentContainer.GetComponentsInChildren<QuestButtonUI>(true);
        // The default selection is the first grandchild, a header. Each quest button shown in the
        // track HUD replaces that default, so the last such button wins.
        GameObject firstChild = questSelectionContentContainer.GetChild(0).GetChild(0).gameObject;  // Header Container -> Header
        foreach (var active in activeQuests)
        {
            if (active.Quest != null && active.Quest.showInTrackHUD)
            {
                firstChild = active.gameObject;
            }
        }

        // If the container has more than one child and LastSelectedQuest is null, its second child
        // is selected instead; with three children, that is the child at index 1.
        EventSystem.current.SetSelectedGameObject((questSelectionContentContainer.childCount > 1 && LastSelectedQuest == null) ? questSelectionContentContainer.GetChild(1).gameObject : firstChild);
    }

    public bool InAnimation()
    {
        return false;
    }

    /// <summary>
    /// This is static, so every journal window shares it.
    /// </summary>
    public static Quest LastSelectedQuest;

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    protected void VerticalSlideDown(RectTransform panel)
    {
        // Killing the running sequence first stops an open and a close from tweening the panel at
        // the same time.
        animationSequence?.Kill();
        animationSequence = DOTween.Sequence();

        float targetY = defaultAnchoredPos.y;

        // The panel starts offset by its own height and tweens to its default y over 0.25 seconds.
        panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, panel.sizeDelta.y);

        animationSequence.Append(panel.DOAnchorPosY(targetY, 0.25f));

        animationSequence.OnComplete(FirstFrameSetup);

        // Setting update to true makes the tween independent of Time.timeScale, so it still runs
        // while the game is paused.
        animationSequence.SetUpdate(true);
    }
    protected void VerticalSlideUp(RectTransform panel)
    {
        animationSequence?.Kill();
        animationSequence = DOTween.Sequence();

        float targetY = panel.sizeDelta.y;

        animationSequence.Append(panel.DOAnchorPosY(targetY, 0.25f));
        animationSequence.OnComplete(() => panel.anchoredPosition = defaultAnchoredPos);

        animationSequence.SetUpdate(true);
    }
}
