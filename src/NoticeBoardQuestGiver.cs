/*
 * This notice-board quest giver keeps up to five generated job offers and shows them through
 * NoticeBoardQuestDialogueUI. A coroutine generates offers when save data is applied and again
 * when the language changes. On a language change, existing generated quests are first
 * unregistered and cleared. Accepting an offer gives it to the player's quest list and raises
 * OnAcceptedOrder.
 */
using System.Collections;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class NoticeBoardQuestGiver : QuestGiver, IUsable
{
    private QuestGeneratorEntity generator;
    public delegate void AcceptedOrder();
    public static event AcceptedOrder OnAcceptedOrder;

    private string lastRecordedLanguage;

    public override string RecordData()
    {
        // Nothing is saved, so offers are not restored on load; saveDataApplied triggers
        // StartQuestGeneration to rebuild them.
        return string.Empty;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        SaveSystem.saveDataApplied += StartQuestGeneration;
        GeneralSettingsManager.OnChangedLanguage += RegenerateQuests;
    }
    
    public override void OnDisable()
    {
        SaveSystem.saveDataApplied -= StartQuestGeneration;
        GeneralSettingsManager.OnChangedLanguage -= RegenerateQuests;
        base.OnDisable();
    }

    private void RegenerateQuests()
    {
        // Regeneration runs only when the current language differs from the last one recorded
        // here.
        if (lastRecordedLanguage == Localization.Language) return;
        
        lastRecordedLanguage = Localization.Language;
        // Stopping coroutines first keeps a running GenerateQuests from adding old-language offers
        // after the list is cleared.
        StopAllCoroutines();
        offerableQuests.Clear();
        
        if (generator != null)
        {
            foreach (var quest in generator.questListContainer.questList)
            {
                QuestMachine.UnregisterQuestInstance(quest);
            }
            
            generator.questListContainer.questList.Clear();
        }
        
        StartQuestGeneration();
    }

    public void StartQuestGeneration()
    {
        if (!gameObject.activeInHierarchy) return;
        
        StartCoroutine(GenerateQuests());
        
    }

    private IEnumerator GenerateQuests()
    {
        yield return new WaitForSeconds(0.05f);

        questDialogueUI = UIManager.Instance.NoticeBoardUI;

        if (generator == null) generator = GetComponent<QuestGeneratorEntity>();
        // The builder is set on every run, so generated quests go through the notice-board
        // handling of ForgeAndDeliver steps.
        generator.questGenerator.planToQuestBuilder = new NoticeBoardPlanToQuestBuilder();

        if (PlayerVillageManager.Village != null)
        {
            // Domains come from the village's children only when none are assigned or the first
            // slot is null.
            if (generator.domains == null || generator.domains.Length == 0 || generator.domains[0] == null)
            {
                generator.domains = PlayerVillageManager.Village.GetComponentsInChildren<QuestDomain>();
            }
        }
        
        // The loop runs at most five minus the current offer count; with 3 offers it tries twice.
        // After waiting for any running generation, the count is rechecked so the offers stop at
        // five.
        for (int i = offerableQuests.Count; i < 5; i++)
        {
            if (generator.isGenerating)
            {
                yield return new WaitUntil(() => !generator.isGenerating);
            }
            else
            {
                yield return new WaitForSeconds(0.05f);
            }

            if (offerableQuests.Count >= 5)
            {
                break;
            }
            
            generator.GenerateQuest();
        }
    }

    protected override void RecordRelevantPlayerQuests()
    {
        base.RecordRelevantPlayerQuests();
        // Active quests recorded by the base are dropped, leaving only offers for the board.
        activeQuests.Clear();
    }
    
    protected override void StartMostRelevantDialogue()
    {
        foreach (var quest in offerableQuests)
        {
            // Each offer is stamped with the player as greeter before the board opens.
            quest.greeterID = playerTextInfo.id.value;
            quest.greeter = playerTextInfo.displayName.value;
        }

        // ShowJobs is reached through a cast, so any unset or differently typed UI is replaced by
        // the notice-board UI first.
        if (questDialogueUI == null || questDialogueUI.GetType() != typeof(NoticeBoardQuestDialogueUI))
        {
            questDialogueUI = UIManager.Instance.NoticeBoardUI;
        }

        (questDialogueUI as NoticeBoardQuestDialogueUI).ShowJobs(offerableQuests, OnAcceptQuest);
    }
    
    protected override void OnAcceptQuest(Quest quest)
    {
        // The discuss messages bracket removing any copy with this ID from the player's list,
        // before the quest is given and states are recorded.
        QuestMachineMessages.DiscussQuest(player, this, id, quest.id);
        playerQuestListContainer.DeleteQuest(quest.id);
        QuestMachineMessages.DiscussedQuest(player, this, id, quest.id);
        GiveQuestToQuester(quest, playerTextInfo, playerQuestListContainer);
        RecordQuestsByState();
        OnAcceptedOrder?.Invoke();
    }

    public void OnInteract()
    {
        StartDialogue(null);
    }

    public void OnConfirm(ItemObject withItem = null)
    {
    }

    public void OnCancel()
    {
    }
    
    public bool IsInteractable()
    {
        return true;
    }
}
