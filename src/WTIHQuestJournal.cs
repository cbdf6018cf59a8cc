/*
 * Player quest journal that limits HUD tracking to one quest, replaces static quests with the same
 * ID when one is added, and rebuilds the text of generated orders when the language changes.
 * OnEnable subscribes UpdateOrdersLanguage to the language event and OnDisable unsubscribes it.
 * Generated orders are rebuilt from the labels that WTIHRewardSystem stores on them.
 */
using System.Collections.Generic;
using PixelCrushers.QuestMachine;
using PixelCrushers;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class WTIHQuestJournal : QuestJournal
{
    private string lastQuestID = "";

    public override void OnEnable()
    {
        base.OnEnable();
        GeneralSettingsManager.OnChangedLanguage += UpdateOrdersLanguage;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        GeneralSettingsManager.OnChangedLanguage -= UpdateOrdersLanguage;
    }

    public override bool CheckTrackingToggles(string questID)
    {
        // A repeated call for the same quest ID returns false and changes nothing. The ID is
        // remembered even when the call ends in the base class.
        if (lastQuestID == questID)
            return false;

        lastQuestID = questID;

        Quest previousQuest = questList.Find(quest => quest.showInTrackHUD && quest.id.value != questID);
        
        Quest quest = FindQuest(questID);

        // If another quest is already tracked, the new quest is untracked and the old one kept.
        // Bad_Weapon_C is the exception: it takes tracking over from the old quest.
        if (previousQuest != null)
        {
            if (quest != null)
            {
                if(quest.id.value == "Bad_Weapon_C")
                {
                    previousQuest.showInTrackHUD = false;
                    return true;
                }

                quest.showInTrackHUD = false;
            }
            return false;
        }

        return base.CheckTrackingToggles(questID);
    }

    public override Quest AddQuest(Quest quest)
    {
        if (quest == null) { return null; }

        if(quest.isProcedurallyGenerated)
        {
            // A generated order is tracked only when no quest in the journal is tracked yet.
            bool notFirstProceduresOrder = questList.Find(x => x.showInTrackHUD) != null;

            quest.showInTrackHUD = !notFirstProceduresOrder;

        }
        else
        {
            string questID = StringField.GetStringValue(quest.id);
            Quest existingQuest = FindQuest(questID);
            // Deletes every existing quest with the same ID before the incoming one is handed to
            // the base class.
            while (existingQuest != null)
            {
                DeleteQuest(existingQuest);
                existingQuest = FindQuest(questID);
            }

            // If it was deleted, undelete:
            if (deletedStaticQuests.Contains(questID))
            {
                deletedStaticQuests.Remove(questID);
            }
        }


        return base.AddQuest(quest);
    }


    public void UpdateOrdersLanguage()
    {
        foreach(Quest quest in questList)
        {
            if (quest.isProcedurallyGenerated)
            {

                // Fixed indices: node 1, state info 1 and categories 1 and 2 must exist. Category
                // 1 is emptied, and only category 2 is refilled with the description.
                QuestStateInfo questInfo = quest.nodeList[1].stateInfoList[1];

                // Labels 0, 1 and 2 hold the actor, the item name and the quantity, in the order
                // DetermineReward appends them. int.Parse throws on a non-numeric quantity.
                Item item = PlayerInventoryManager.GetItemFromName(quest.labels[1].value);

                int quantity = int.Parse(quest.labels[2].value);

                questInfo.categorizedContentList[1].contentList.Clear();
                questInfo.categorizedContentList[2].contentList.Clear();

                string questTitle = DialogueManager.GetLocalizedText("Quest_Generation_Title");

                // Adds a missing trailing space, so with quantity 3 the title reads as the
                // localized prefix, a space, "3 " and the item's display name.
                if (questTitle[questTitle.Length - 1] != ' ')
                    questTitle += " ";

                quest.title = new StringField(questTitle + quantity + " " + item.objectName);

                string itemText = quantity + " " + item.objectName;

                string actorName = DialogueLua.GetLocalizedActorField(quest.labels[0].value, "Display Name").asString;

                actorName = WTIHSubtitleUIPanel.CapitalizeCharacterName(actorName);

                string questDescription = DialogueManager.GetLocalizedText("Quest_Generation_HUD");
                // The localized template's {ITEM} becomes quantity plus item name and {NPC}
                // becomes the capitalized actor name. An empty result adds no body content.
                questDescription = questDescription.Replace("{ITEM}", itemText).Replace("{NPC}", actorName);

                if (!string.IsNullOrEmpty(questDescription))
                {
                    QuestContent questContentBody = CreateBodyContent(questDescription);
                    questInfo.categorizedContentList[2].contentList.Add(questContentBody);
                }

            }
        }
    }

    private QuestContent CreateBodyContent(string text)
    {
        BodyTextQuestContent questContent = ScriptableObject.CreateInstance<BodyTextQuestContent>();
        questContent.name = "text";
        questContent.bodyText = new StringField(text);

        return questContent;
    }
}
