// Stand-in for Quest Machine's static registry of quest instances and containers, its messages and tag replacement.
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.QuestMachine
{
    public static class QuestMachine
    {
        private static readonly Dictionary<string, List<Quest>> instances = new Dictionary<string, List<Quest>>();
        internal static readonly List<QuestListContainer> containers = new List<QuestListContainer>();

        public static bool isLoadingGame { get; internal set; }

        internal static void Reset()
        {
            instances.Clear();
            containers.Clear();
            isLoadingGame = false;
        }

        public static Dictionary<string, List<Quest>> GetAllQuestInstances()
        {
            return instances;
        }

        internal static void RegisterQuestInstance(Quest quest)
        {
            if (quest == null) return;
            string questID = StringField.GetStringValue(quest.id);
            if (!instances.TryGetValue(questID, out var list)) instances[questID] = list = new List<Quest>();
            if (!list.Contains(quest)) list.Add(quest);
        }

        public static void UnregisterQuestInstance(Quest quest)
        {
            if (quest == null) return;
            string questID = StringField.GetStringValue(quest.id);
            if (!instances.TryGetValue(questID, out var list)) return;
            list.Remove(quest);
            if (list.Count == 0) instances.Remove(questID);
        }

        internal static void RegisterQuestListContainer(QuestListContainer container)
        {
            if (!containers.Contains(container)) containers.Add(container);
        }

        internal static void UnregisterQuestListContainer(QuestListContainer container)
        {
            containers.Remove(container);
        }

        public static Quest GetQuestInstance(string questID, string questerID = null)
        {
            if (questID == null || !instances.TryGetValue(questID, out var list)) return null;
            foreach (var quest in list)
            {
                if (quest != null && (string.IsNullOrEmpty(questerID) || quest.questerID == questerID)) return quest;
            }
            return null;
        }

        public static QuestState GetQuestState(string questID, string questerID = null)
        {
            var quest = GetQuestInstance(questID, questerID);
            return quest != null ? quest.GetState() : QuestState.WaitingToStart;
        }

        public static QuestNodeState GetQuestNodeState(string questID, string questNodeID, string questerID = null)
        {
            var node = GetQuestInstance(questID, questerID)?.GetNode(questNodeID);
            return node != null ? node.GetState() : QuestNodeState.Inactive;
        }

        public static void SetQuestNodeState(string questID, string questNodeID, QuestNodeState state, string questerID = null)
        {
            GetQuestInstance(questID, questerID)?.GetNode(questNodeID)?.SetState(state);
        }

        // A quest asset by id: from a container's list, an instance's original, or Resources/Quests.
        internal static Quest FindQuestAsset(string questID)
        {
            foreach (var container in containers)
            {
                foreach (var quest in container.questList)
                {
                    if (quest == null || StringField.GetStringValue(quest.id) != questID) continue;
                    if (!quest.isInstance) return quest;
                    if (quest.originalAsset != null) return quest.originalAsset;
                }
            }
            foreach (var quest in Resources.LoadAll<Quest>("Quests"))
            {
                quest.EnsureStructure();
                if (StringField.GetStringValue(quest.id) == questID) return quest;
            }
            return null;
        }

        public static QuestJournal GetQuestJournal()
        {
            return containers.Find(c => c is QuestJournal && c) as QuestJournal;
        }

        // An empty questerID gives the quest to the player's journal.
        public static Quest GiveQuestToQuester(Quest quest, string questerID)
        {
            if (quest == null) return null;
            var container = string.IsNullOrEmpty(questerID) ? GetQuestJournal()
                : containers.Find(c => c && StringField.GetStringValue(c.id) == questerID);
            if (container == null) return null;
            var instance = quest.isInstance ? quest : quest.Clone();
            instance.AssignQuester(new QuestParticipantTextInfo(container.id, container.displayName, container.image, null));
            instance.timesAccepted++;
            container.AddQuest(instance);
            instance.SetState(QuestState.Active);
            QuestMachineMessages.RefreshUIs(instance);
            return instance;
        }
    }

    public static class QuestMachineMessages
    {
        public const string QuestStateChangedMessage = "Quest State Changed";
        public const string RefreshUIsMessage = "Refresh UIs";
        public const string DiscussQuestMessage = "Discuss Quest";
        public const string DiscussedQuestMessage = "Discussed Quest";

        public static void RefreshUIs(object sender)
        {
            MessageSystem.SendMessage(sender, RefreshUIsMessage, string.Empty);
        }

        public static void DiscussQuest(object sender, object target, StringField questGiverID, StringField questID)
        {
            MessageSystem.SendMessageWithTarget(sender, target, DiscussQuestMessage, StringField.GetStringValue(questID), StringField.GetStringValue(questGiverID));
        }

        public static void DiscussedQuest(object sender, object target, StringField questGiverID, StringField questID)
        {
            MessageSystem.SendMessageWithTarget(sender, target, DiscussedQuestMessage, StringField.GetStringValue(questID), StringField.GetStringValue(questGiverID));
        }
    }

    public static class QuestMachineTags
    {
        // Replaces the quest's tags ({QUESTER}, {QUESTGIVER}, ...) and {#counter} with the counter's value.
        public static string ReplaceTags(StringField text, Quest quest)
        {
            string s = StringField.GetStringValue(text);
            if (string.IsNullOrEmpty(s) || quest == null) return s;
            if (quest.tagDictionary != null) foreach (var e in quest.tagDictionary.entries) s = s.Replace(e.tag, e.value);
            if (quest.counterList != null) foreach (var c in quest.counterList) s = s.Replace("{#" + c.name + "}", c.currentValue.ToString());
            return s;
        }
    }
}
