// Stand-in for Quest Machine's quest list containers: the player's QuestJournal and QuestGivers, saved as Savers.
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.QuestMachine
{
    public interface IQuestMachineID
    {
    }

    public delegate void QuestParameterDelegate(Quest quest);

    public class QuestListContainer : Saver, IQuestMachineID
    {
        public StringField id;
        public StringField displayName;
        public Sprite image;
        public List<Quest> questList = new List<Quest>();

        public override void OnEnable()
        {
            base.OnEnable();
            QuestMachine.RegisterQuestListContainer(this);
            foreach (var quest in questList) if (quest != null && quest.isInstance) QuestMachine.RegisterQuestInstance(quest);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            QuestMachine.UnregisterQuestListContainer(this);
            foreach (var quest in questList) if (quest != null && quest.isInstance) QuestMachine.UnregisterQuestInstance(quest);
        }

        public virtual Quest AddQuest(Quest quest)
        {
            if (quest == null) return null;
            quest.EnsureStructure();
            questList.Add(quest);
            QuestMachine.RegisterQuestInstance(quest);
            return quest;
        }

        public virtual void DeleteQuest(Quest quest)
        {
            if (quest == null || !questList.Remove(quest)) return;
            quest.StopChecking();
            QuestMachine.UnregisterQuestInstance(quest);
        }

        public void DeleteQuest(StringField questID)
        {
            DeleteQuest(FindQuest(StringField.GetStringValue(questID)));
        }

        public Quest FindQuest(string questID)
        {
            return questList.Find(q => q != null && StringField.GetStringValue(q.id) == questID);
        }

        [System.Serializable]
        public class ContainerData
        {
            public List<QuestData> quests = new List<QuestData>();
            public List<string> deletedStaticQuests = new List<string>();
        }

        // Only instances are saved: a giver's quest assets stay as they are.
        public override string RecordData()
        {
            var data = new ContainerData();
            foreach (var quest in questList) if (quest != null && quest.isInstance) data.quests.Add(QuestData.Record(quest));
            if (this is QuestJournal journal) data.deletedStaticQuests.AddRange(journal.deletedStaticQuests);
            return SaveSystem.Serialize(data);
        }

        // The saved instances replace the current ones; each is found in the list, or cloned from its asset, or rebuilt when generated.
        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize<ContainerData>(s);
            if (data == null) return;
            var old = questList.FindAll(q => q != null && q.isInstance);
            questList.RemoveAll(q => q == null || q.isInstance);
            QuestMachine.isLoadingGame = true;
            try
            {
                foreach (var record in data.quests)
                {
                    var quest = old.Find(q => StringField.GetStringValue(q.id) == record.id && q.isProcedurallyGenerated == (record.generated != null));
                    if (quest != null) old.Remove(quest);
                    else quest = record.Create();
                    if (quest == null) continue;
                    record.Apply(quest);
                    questList.Add(quest);
                    QuestMachine.RegisterQuestInstance(quest);
                }
                foreach (var quest in old)
                {
                    quest.StopChecking();
                    QuestMachine.UnregisterQuestInstance(quest);
                }
                if (this is QuestJournal journal) journal.deletedStaticQuests = data.deletedStaticQuests;
            }
            finally
            {
                QuestMachine.isLoadingGame = false;
            }
            foreach (var quest in questList.ToArray()) if (quest.isInstance) quest.ResumeChecking();
            QuestMachineMessages.RefreshUIs(this);
        }
    }

    public class QuestJournal : QuestListContainer, IMessageHandler
    {
        public List<string> deletedStaticQuests = new List<string>();
        public UnityUIQuestJournalUI questJournalUI;
        public IQuestHUD questHUD;

        // The quest assets the scene puts in the journal become the player's instances.
        public override void Start()
        {
            base.Start();
            InstantiateStaticQuests();
        }

        public override void OnEnable()
        {
            InstantiateStaticQuests();
            base.OnEnable();
            MessageSystem.AddListener(this, QuestMachineMessages.QuestStateChangedMessage, string.Empty);
            MessageSystem.AddListener(this, QuestMachineMessages.RefreshUIsMessage, string.Empty);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            MessageSystem.RemoveListener(this);
        }

        private void InstantiateStaticQuests()
        {
            for (int i = 0; i < questList.Count; i++)
            {
                var quest = questList[i];
                if (quest == null || quest.isInstance) continue;
                questList[i] = quest.Clone();
                if (QuestMachine.containers.Contains(this)) QuestMachine.RegisterQuestInstance(questList[i]);
                questList[i].ResumeChecking();
            }
        }

        public override Quest AddQuest(Quest quest)
        {
            base.AddQuest(quest);
            // A quest added tracked meets the tracking rule (CheckTrackingToggles decides which quest stays tracked).
            if (quest != null && quest.showInTrackHUD) CheckTrackingToggles(StringField.GetStringValue(quest.id));
            RepaintUIs();
            return quest;
        }

        public override void DeleteQuest(Quest quest)
        {
            if (quest == null || !questList.Contains(quest)) return;
            base.DeleteQuest(quest);
            string questID = StringField.GetStringValue(quest.id);
            if (!quest.isProcedurallyGenerated && !deletedStaticQuests.Contains(questID)) deletedStaticQuests.Add(questID);
            RepaintUIs();
        }

        // Tracking one quest untracks the others; true when any other quest changed.
        public virtual bool CheckTrackingToggles(string questID)
        {
            bool changed = false;
            foreach (var quest in questList)
            {
                if (quest == null || !quest.showInTrackHUD || StringField.GetStringValue(quest.id) == questID) continue;
                quest.showInTrackHUD = false;
                changed = true;
            }
            return changed;
        }

        public void ToggleJournalUI()
        {
            if (questJournalUI == null) questJournalUI = FindObjectOfType<UnityUIQuestJournalUI>(true);
            if (questJournalUI != null) questJournalUI.Toggle(this);
        }

        public virtual void RepaintUIs()
        {
            if (questJournalUI != null && questJournalUI.isVisible) questJournalUI.Repaint();
            questHUD?.Repaint(this);
        }

        public void OnMessage(MessageArgs messageArgs)
        {
            RepaintUIs();
        }
    }

    public class QuestGiver : QuestListContainer
    {
        public UnityUIQuestDialogueUI questDialogueUI;
        protected List<Quest> offerableQuests = new List<Quest>();
        protected List<Quest> activeQuests = new List<Quest>();
        protected GameObject player;
        protected QuestListContainer playerQuestListContainer;
        protected QuestParticipantTextInfo playerTextInfo;

        public override Quest AddQuest(Quest quest)
        {
            base.AddQuest(quest);
            if (quest != null && quest.GetState() == QuestState.WaitingToStart && !offerableQuests.Contains(quest)) offerableQuests.Add(quest);
            return quest;
        }

        // A null player means the registered journal.
        public void StartDialogue(GameObject player)
        {
            this.player = player;
            playerQuestListContainer = player != null ? player.GetComponent<QuestJournal>() : QuestMachine.GetQuestJournal();
            if (playerQuestListContainer == null) return;
            playerTextInfo = new QuestParticipantTextInfo(playerQuestListContainer.id, playerQuestListContainer.displayName, playerQuestListContainer.image, null);
            RecordQuestsByState();
            StartMostRelevantDialogue();
        }

        protected void RecordQuestsByState()
        {
            offerableQuests.Clear();
            activeQuests.Clear();
            foreach (var quest in questList)
            {
                if (quest == null || quest.GetState() != QuestState.WaitingToStart) continue;
                if (playerQuestListContainer != null && playerQuestListContainer.FindQuest(StringField.GetStringValue(quest.id)) != null) continue;
                offerableQuests.Add(quest);
            }
            RecordRelevantPlayerQuests();
        }

        protected virtual void RecordRelevantPlayerQuests()
        {
            if (playerQuestListContainer == null) return;
            foreach (var quest in playerQuestListContainer.questList)
            {
                if (quest != null && quest.GetState() == QuestState.Active && StringField.GetStringValue(quest.questGiverID) == StringField.GetStringValue(id)) activeQuests.Add(quest);
            }
        }

        /// <summary>
        /// This stub shows only the first offerable quest, or else the first active quest, and
        /// never a list to choose from; Quest Machine's quest giver offers a list of quests when
        /// more than one applies.
        /// </summary>
        protected virtual void StartMostRelevantDialogue()
        {
            if (questDialogueUI == null) return;
            if (offerableQuests.Count > 0) questDialogueUI.ShowQuest(offerableQuests[0], OnAcceptQuest);
            else if (activeQuests.Count > 0) questDialogueUI.ShowQuest(activeQuests[0], null);
        }

        protected virtual void OnAcceptQuest(Quest quest)
        {
            GiveQuestToQuester(quest, playerTextInfo, playerQuestListContainer);
            RecordQuestsByState();
        }

        // An asset is cloned; a generated instance moves from this giver to the quester.
        public void GiveQuestToQuester(Quest quest, QuestParticipantTextInfo questerTextInfo, QuestListContainer questerQuestListContainer)
        {
            if (quest == null || questerQuestListContainer == null) return;
            var instance = quest;
            if (quest.isInstance)
            {
                questList.Remove(quest);
                offerableQuests.Remove(quest);
            }
            else instance = quest.Clone();
            instance.questGiverID = new StringField(StringField.GetStringValue(id));
            instance.tagDictionary.SetTag("{QUESTGIVERID}", id);
            instance.tagDictionary.SetTag("{QUESTGIVER}", displayName);
            if (questerTextInfo != null) instance.AssignQuester(questerTextInfo);
            instance.timesAccepted++;
            questerQuestListContainer.AddQuest(instance);
            instance.SetState(QuestState.Active);
            QuestMachineMessages.RefreshUIs(this);
        }
    }
}
