/*
 * Builds notice-board quests by handling plan steps whose action is exactly ForgeAndDeliver from
 * the quest's labels, passing every other step to the base PlanToQuestBuilder. For such a step,
 * the condition is a message condition that uses the action completion's sender and target IDs.
 * Its HUD text comes from a localized template filled with the item and NPC. Label 0 holds the
 * NPC, 1 the item ID and 2 the quantity.
 */
using System.Collections.Generic;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class NoticeBoardPlanToQuestBuilder : PlanToQuestBuilder
{
    protected override void AddStepCondition(QuestBuilder questBuilder, QuestNode conditionNode, string targetEntity, string targetDescriptor,
        string domainName, HashSet<string> counterNames, out string counterName, out int requiredCounterValue, PlanStep goal, PlanStep step)
    {
        // The out values stay empty and zero for ForgeAndDeliver steps, so no counter is tied to
        // them.
        counterName = string.Empty;
        requiredCounterValue = 0;
        ActionCompletion actionStep = step.action.completion;

        var forgeSmith = questBuilder.quest.labels[0];
        
        if (step.action.GetType() == typeof(ForgeAndDeliver))
        {
            // For example, quantity label 3 and item label Sword give "Delivered 3 Sword"; label 0
            // is passed as the last argument.
            StringField description = new StringField("Delivered " + questBuilder.quest.labels[2].value + " " + questBuilder.quest.labels[1].value);
            questBuilder.AddMessageCondition(conditionNode, QuestMessageParticipant.Any, actionStep.senderID, QuestMessageParticipant.Any, actionStep.targetID, description, forgeSmith);
        }
        else
        {
            base.AddStepCondition(questBuilder, conditionNode, targetEntity, targetDescriptor, domainName, counterNames, out counterName,
                out requiredCounterValue, goal, step);
        }
    }

    protected override void AddStepNodeText(QuestBuilder questBuilder, QuestNode conditionNode, QuestStateInfo state, string targetEntity,
        string targetDescriptor, string domainName, string counterName, int requiredCounterValue, PlanStep step, ActionStateText actionStateText, bool isLastStepCompletion)
    {
        if (step.action.GetType() == typeof(ForgeAndDeliver))
        {
            string itemId = questBuilder.quest.labels[1].value;
            Item item = PlayerInventoryManager.GetItemFromName(itemId);
            // The item ID is resolved through PlayerInventoryManager so the text uses the item's
            // objectName rather than its ID.
            string itemName = questBuilder.quest.labels[2].value + " " + item.objectName;

            string npcName = DialogueLua.GetLocalizedActorField(questBuilder.quest.labels[0].value, "Display Name").asString;
            npcName = WTIHSubtitleUIPanel.CapitalizeCharacterName(npcName, false);
            
            string hudText = DialogueManager.GetLocalizedText("Quest_Generation_HUD");
            // The {ITEM} and {NPC} placeholders become, for example, "3 Sword" and the capitalized
            // localized display name of the NPC.
            hudText = hudText.Replace("{ITEM}", itemName).Replace("{NPC}", npcName);
            
            // An empty localized template adds no HUD content.
            if (!string.IsNullOrEmpty(hudText))
            {
                QuestContent hudInstruction = questBuilder.CreateBodyContent(hudText);    
                state.categorizedContentList[(int)QuestContentCategory.HUD].contentList.Add(hudInstruction);
            }
        }
        else
        {
            base.AddStepNodeText(questBuilder, conditionNode, state, targetEntity, targetDescriptor, domainName, counterName, requiredCounterValue, step, actionStateText, isLastStepCompletion);
        }
    }
}
