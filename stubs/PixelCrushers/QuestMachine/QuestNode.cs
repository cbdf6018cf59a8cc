// Stand-in for Quest Machine's quest nodes: node states, condition sets, per-state text and actions.
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.QuestMachine
{
    public enum QuestNodeState { Inactive, Active, True }

    public enum QuestNodeType { Start, Success, Failure, Condition, Journal }

    public enum QuestContentCategory { Dialogue, Journal, HUD }

    public enum ConditionCountMode { All, Any }

    [System.Serializable]
    public class QuestContentSet
    {
        public List<QuestContent> contentList = new List<QuestContent>();
    }

    [System.Serializable]
    public class QuestStateInfo
    {
        public List<QuestContentSet> categorizedContentList = new List<QuestContentSet>();
        public List<QuestAction> actionList = new List<QuestAction>();
        [System.NonSerialized] private Quest quest;
        [System.NonSerialized] private QuestNode node;

        public static QuestStateInfo GetStateInfo(List<QuestStateInfo> stateInfoList, QuestNodeState state)
        {
            Fill(stateInfoList, 3);
            return stateInfoList[(int)state];
        }

        internal static void Fill(List<QuestStateInfo> list, int count)
        {
            while (list.Count < count) list.Add(new QuestStateInfo());
            for (int i = 0; i < list.Count; i++)
            {
                var info = list[i] ?? (list[i] = new QuestStateInfo());
                if (info.categorizedContentList == null) info.categorizedContentList = new List<QuestContentSet>();
                if (info.actionList == null) info.actionList = new List<QuestAction>();
                while (info.categorizedContentList.Count < 3) info.categorizedContentList.Add(new QuestContentSet());
                foreach (var set in info.categorizedContentList) if (set.contentList == null) set.contentList = new List<QuestContent>();
            }
        }

        internal void Bind(Quest quest, QuestNode node)
        {
            this.quest = quest;
            this.node = node;
        }

        internal void ExecuteActions()
        {
            foreach (var action in actionList.ToArray())
            {
                if (action == null) continue;
                action.quest = quest;
                action.questNode = node;
                action.Execute();
            }
        }

        internal QuestStateInfo Clone()
        {
            var copy = new QuestStateInfo();
            copy.categorizedContentList = categorizedContentList.ConvertAll(set => new QuestContentSet { contentList = set.contentList.ConvertAll(c => c != null ? Object.Instantiate(c) : null) });
            copy.actionList = actionList.ConvertAll(a => a != null ? Object.Instantiate(a) : null);
            return copy;
        }
    }

    [System.Serializable]
    public class QuestConditionSet
    {
        public List<QuestCondition> conditionList = new List<QuestCondition>();
        public ConditionCountMode conditionCountMode;
    }

    [System.Serializable]
    public class QuestNode
    {
        public StringField id;
        public QuestNodeType nodeType = QuestNodeType.Journal;
        public List<int> childIndexList = new List<int>();
        public QuestConditionSet conditionSet = new QuestConditionSet();
        public List<QuestStateInfo> stateInfoList = new List<QuestStateInfo>();
        [SerializeField] private QuestNodeState state;
        [System.NonSerialized] private Quest quest;
        [System.NonSerialized] private bool isChecking;
        [System.NonSerialized] private HashSet<QuestCondition> trueConditions;

        public QuestNodeState GetState()
        {
            return state;
        }

        // Active starts the conditions (a node without conditions is true at once); True runs the
        // True actions, activates the children and ends the quest at a Success or Failure node.
        public void SetState(QuestNodeState newState, bool informListeners = true)
        {
            StopConditions();
            state = newState;
            QuestStateInfo.GetStateInfo(stateInfoList, newState).ExecuteActions();
            if (state != newState) return;
            if (informListeners && quest != null)
            {
                MessageSystem.SendMessage(this, QuestMachineMessages.QuestStateChangedMessage, StringField.GetStringValue(quest.id), StringField.GetStringValue(id), newState);
            }
            if (state != newState) return;
            if (newState == QuestNodeState.Active) StartConditions();
            else if (newState == QuestNodeState.True) Complete();
        }

        internal void RestoreState(QuestNodeState savedState)
        {
            StopConditions();
            state = savedState;
        }

        internal void ResumeChecking()
        {
            if (state == QuestNodeState.Active && !isChecking) StartConditions();
        }

        private void StartConditions()
        {
            if (quest != null && quest.GetState() != QuestState.Active) return;
            var conditions = conditionSet.conditionList.FindAll(c => c != null);
            if (conditions.Count == 0)
            {
                SetState(QuestNodeState.True);
                return;
            }
            trueConditions = new HashSet<QuestCondition>();
            isChecking = true;
            foreach (var condition in conditions)
            {
                if (state != QuestNodeState.Active || !isChecking) return;
                condition.quest = quest;
                condition.questNode = this;
                condition.StartChecking(() => OnConditionTrue(condition));
            }
        }

        private void OnConditionTrue(QuestCondition condition)
        {
            if (state != QuestNodeState.Active || !isChecking) return;
            trueConditions.Add(condition);
            int needed = conditionSet.conditionCountMode == ConditionCountMode.Any ? 1 : conditionSet.conditionList.FindAll(c => c != null).Count;
            if (trueConditions.Count >= needed) SetState(QuestNodeState.True);
        }

        internal void StopConditions()
        {
            if (!isChecking) return;
            isChecking = false;
            foreach (var condition in conditionSet.conditionList) if (condition != null) condition.StopChecking();
        }

        private void Complete()
        {
            if (quest == null) return;
            foreach (int index in childIndexList)
            {
                if (index < 0 || index >= quest.nodeList.Count) continue;
                var child = quest.nodeList[index];
                if (child.state == QuestNodeState.Inactive && quest.GetState() == QuestState.Active) child.SetState(QuestNodeState.Active);
            }
            if (quest.GetState() != QuestState.Active) return;
            if (nodeType == QuestNodeType.Success) quest.SetState(QuestState.Successful);
            else if (nodeType == QuestNodeType.Failure) quest.SetState(QuestState.Failed);
        }

        internal void Bind(Quest quest)
        {
            this.quest = quest;
            if (id == null) id = new StringField(string.Empty);
            if (childIndexList == null) childIndexList = new List<int>();
            if (conditionSet == null) conditionSet = new QuestConditionSet();
            if (conditionSet.conditionList == null) conditionSet.conditionList = new List<QuestCondition>();
            if (stateInfoList == null) stateInfoList = new List<QuestStateInfo>();
            QuestStateInfo.Fill(stateInfoList, 3);
            foreach (var info in stateInfoList) info.Bind(quest, this);
        }

        internal QuestNode Clone()
        {
            return new QuestNode
            {
                id = new StringField(StringField.GetStringValue(id)),
                nodeType = nodeType,
                childIndexList = new List<int>(childIndexList),
                conditionSet = new QuestConditionSet
                {
                    conditionList = conditionSet.conditionList.ConvertAll(c => c != null ? Object.Instantiate(c) : null),
                    conditionCountMode = conditionSet.conditionCountMode
                },
                stateInfoList = stateInfoList.ConvertAll(s => s.Clone()),
                state = state
            };
        }
    }
}
