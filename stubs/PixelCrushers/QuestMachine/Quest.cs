// Stand-in for Quest Machine's Quest asset: states, nodes, counters, labels, tags, cloning into instances.
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.QuestMachine
{
    public enum QuestState { WaitingToStart, Active, Successful, Failed, Disabled, Abandoned }

    public enum QuestCounterSetValueMode { InformListeners, DontInformListeners }

    [System.Serializable]
    public class QuestCounter
    {
        public string name;
        public int currentValue;
        public int minValue;
        public int maxValue = 100;
        public event System.Action<QuestCounter> changed;

        public void SetValue(int value, QuestCounterSetValueMode mode = QuestCounterSetValueMode.InformListeners)
        {
            currentValue = Mathf.Clamp(value, minValue, maxValue);
            if (mode == QuestCounterSetValueMode.InformListeners) changed?.Invoke(this);
        }
    }

    [System.Serializable]
    public class TagDictionary
    {
        [System.Serializable]
        public class Entry
        {
            public string tag;
            public string value;
        }

        public List<Entry> entries = new List<Entry>();

        public void SetTag(string tag, string value)
        {
            var entry = entries.Find(e => e.tag == tag);
            if (entry == null) entries.Add(entry = new Entry { tag = tag });
            entry.value = value;
        }

        public void SetTag(string tag, StringField value)
        {
            SetTag(tag, StringField.GetStringValue(value));
        }

        public string GetTagValue(string tag, string defaultValue)
        {
            var entry = entries.Find(e => e.tag == tag);
            return entry != null ? entry.value : defaultValue;
        }
    }

    public class QuestParticipantTextInfo
    {
        public StringField id;
        public StringField displayName;
        public Sprite image;
        public TagDictionary tagDictionary;

        public QuestParticipantTextInfo(StringField id, StringField displayName, Sprite image, TagDictionary tagDictionary)
        {
            this.id = id;
            this.displayName = displayName;
            this.image = image;
            this.tagDictionary = tagDictionary ?? new TagDictionary();
        }
    }

    public class Quest : ScriptableObject
    {
        public StringField id;
        public StringField title;
        public StringField group;
        public Sprite icon;
        public List<StringField> labels;
        public StringField questGiverID;
        public string questerID;
        public string greeterID;
        public string greeter;
        public bool isTrackable = true;
        public bool showInTrackHUD = true;
        public bool isProcedurallyGenerated;
        public int timesAccepted;
        public TagDictionary tagDictionary;
        public List<QuestCounter> counterList;
        public List<QuestStateInfo> stateInfoList;
        public List<QuestNode> nodeList;
        [SerializeField] private QuestState state;

        [field: System.NonSerialized] public bool isInstance { get; internal set; }
        [field: System.NonSerialized] public Quest originalAsset { get; internal set; }

        public QuestState GetState()
        {
            return state;
        }

        public void SetState(QuestState newState, bool informListeners = true)
        {
            EnsureStructure();
            state = newState;
            if (newState != QuestState.Active) StopChecking();
            GetStateInfo(newState).ExecuteActions();
            if (informListeners)
            {
                MessageSystem.SendMessage(this, QuestMachineMessages.QuestStateChangedMessage, StringField.GetStringValue(id), null, newState);
            }
            ResumeChecking();
        }

        // An active quest starts at its start node, or restarts the conditions of its active nodes (after loading).
        internal void ResumeChecking()
        {
            EnsureStructure();
            if (state != QuestState.Active || nodeList.Count == 0) return;
            if (nodeList[0].GetState() == QuestNodeState.Inactive) nodeList[0].SetState(QuestNodeState.Active);
            else foreach (var node in nodeList.ToArray()) if (state == QuestState.Active) node.ResumeChecking();
        }

        internal void StopChecking()
        {
            foreach (var node in nodeList) node.StopConditions();
        }

        // Sets states as saved, without running actions or sending messages.
        internal void RestoreState(QuestState questState, List<QuestNodeState> nodeStates)
        {
            EnsureStructure();
            StopChecking();
            state = questState;
            for (int i = 0; i < nodeList.Count && i < nodeStates.Count; i++) nodeList[i].RestoreState(nodeStates[i]);
        }

        public QuestStateInfo GetStateInfo(QuestState questState)
        {
            EnsureStructure();
            return stateInfoList[(int)questState];
        }

        public QuestCounter GetCounter(string counterName)
        {
            return counterList?.Find(c => c.name == counterName);
        }

        public QuestNode GetNode(string nodeID)
        {
            return nodeList?.Find(n => StringField.GetStringValue(n.id) == nodeID);
        }

        public void AssignQuester(QuestParticipantTextInfo quester)
        {
            EnsureStructure();
            questerID = StringField.GetStringValue(quester.id);
            tagDictionary.SetTag("{QUESTERID}", questerID);
            tagDictionary.SetTag("{QUESTER}", quester.displayName);
        }

        public Quest Clone()
        {
            EnsureStructure();
            var copy = CreateInstance<Quest>();
            copy.name = name;
            copy.id = new StringField(StringField.GetStringValue(id));
            copy.title = new StringField(StringField.GetStringValue(title));
            copy.group = new StringField(StringField.GetStringValue(group));
            copy.icon = icon;
            copy.labels = labels.ConvertAll(l => new StringField(StringField.GetStringValue(l)));
            copy.questGiverID = new StringField(StringField.GetStringValue(questGiverID));
            copy.questerID = questerID;
            copy.greeterID = greeterID;
            copy.greeter = greeter;
            copy.isTrackable = isTrackable;
            copy.showInTrackHUD = showInTrackHUD;
            copy.isProcedurallyGenerated = isProcedurallyGenerated;
            copy.timesAccepted = timesAccepted;
            copy.state = state;
            copy.tagDictionary = new TagDictionary();
            foreach (var e in tagDictionary.entries) copy.tagDictionary.SetTag(e.tag, e.value);
            copy.counterList = counterList.ConvertAll(c => new QuestCounter { name = c.name, currentValue = c.currentValue, minValue = c.minValue, maxValue = c.maxValue });
            copy.stateInfoList = stateInfoList.ConvertAll(s => s.Clone());
            copy.nodeList = nodeList.ConvertAll(n => n.Clone());
            copy.isInstance = true;
            copy.originalAsset = isInstance ? originalAsset : this;
            copy.EnsureStructure();
            return copy;
        }

        // Fills lists a JSON asset or CreateInstance leaves empty, and binds nodes, conditions and actions to this quest.
        internal void EnsureStructure()
        {
            if (labels == null) labels = new List<StringField>();
            if (tagDictionary == null) tagDictionary = new TagDictionary();
            if (tagDictionary.entries == null) tagDictionary.entries = new List<TagDictionary.Entry>();
            if (counterList == null) counterList = new List<QuestCounter>();
            if (nodeList == null) nodeList = new List<QuestNode>();
            if (stateInfoList == null) stateInfoList = new List<QuestStateInfo>();
            if (StringField.IsNullOrEmpty(id)) id = new StringField(name);
            if (StringField.IsNullOrEmpty(title)) title = new StringField(StringField.GetStringValue(id));
            if (group == null) group = new StringField(string.Empty);
            if (questGiverID == null) questGiverID = new StringField(string.Empty);
            QuestStateInfo.Fill(stateInfoList, 6);
            foreach (var info in stateInfoList) info.Bind(this, null);
            foreach (var node in nodeList) node.Bind(this);
        }
    }
}
