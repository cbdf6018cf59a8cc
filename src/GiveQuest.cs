/*
 * Gives a quest asset straight to the player. It clones the asset, assigns the journal as quester
 * and drops the quest ID from the journal's deleted static quests. It then adds the quest, sets it
 * Active and refreshes quest UIs.
 */
using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class GiveQuest : MonoBehaviour
{
    public QuestJournal questJournal;

    private void Start()
    {
        // Start replaces any inspector value with the PlayerController's journal; calls made
        // before Start use the inspector value.
        questJournal = PlayerController.Instance.GetComponent<QuestJournal>();
    }

    public void GiveQuestToPlayer(Quest questAsset)
    {
        Quest quest = questAsset.Clone();
        QuestParticipantTextInfo participant = new QuestParticipantTextInfo(questJournal.id, questJournal.displayName, questJournal.image, null);
        quest.AssignQuester(participant);
        quest.timesAccepted = 1;
        questJournal.deletedStaticQuests.Remove(StringField.GetStringValue(quest.id));
        questJournal.AddQuest(quest);
        quest.SetState(QuestState.Active);
        QuestMachineMessages.RefreshUIs(quest);
    }
}
