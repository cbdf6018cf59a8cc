// Stand-in for Quest Machine's saved quest data: states and counters, and the whole structure of generated quests.
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.QuestMachine
{
    [System.Serializable]
    public class QuestData
    {
        [System.Serializable]
        public class Part
        {
            public string type;
            public string json;
        }

        [System.Serializable]
        public class StateData
        {
            public List<Part> actions = new List<Part>();
            public List<List<Part>> contents = new List<List<Part>>();
        }

        [System.Serializable]
        public class NodeData
        {
            public string id;
            public QuestNodeType nodeType;
            public List<int> children;
            public ConditionCountMode countMode;
            public List<Part> conditions = new List<Part>();
            public List<StateData> states = new List<StateData>();
        }

        [System.Serializable]
        public class GeneratedData
        {
            public string title;
            public string group;
            public List<string> labels;
            public List<NodeData> nodes = new List<NodeData>();
            public List<StateData> states = new List<StateData>();
        }

        public string id;
        public QuestState state;
        public List<QuestNodeState> nodeStates = new List<QuestNodeState>();
        public List<QuestCounter> counters = new List<QuestCounter>();
        public List<TagDictionary.Entry> tags = new List<TagDictionary.Entry>();
        public int timesAccepted;
        public bool showInTrackHUD;
        public bool isTrackable;
        public string questerID;
        public string questGiverID;
        public string greeterID;
        public string greeter;
        public GeneratedData generated;

        public static QuestData Record(Quest quest)
        {
            quest.EnsureStructure();
            var data = new QuestData
            {
                id = StringField.GetStringValue(quest.id), state = quest.GetState(), counters = quest.counterList, tags = quest.tagDictionary.entries,
                timesAccepted = quest.timesAccepted, showInTrackHUD = quest.showInTrackHUD, isTrackable = quest.isTrackable, questerID = quest.questerID,
                questGiverID = StringField.GetStringValue(quest.questGiverID), greeterID = quest.greeterID, greeter = quest.greeter
            };
            foreach (var node in quest.nodeList) data.nodeStates.Add(node.GetState());
            if (!quest.isProcedurallyGenerated) return data;
            var g = data.generated = new GeneratedData { title = StringField.GetStringValue(quest.title), group = StringField.GetStringValue(quest.group), labels = quest.labels.ConvertAll(StringField.GetStringValue) };
            foreach (var info in quest.stateInfoList) g.states.Add(RecordState(info));
            foreach (var node in quest.nodeList)
            {
                var n = new NodeData { id = StringField.GetStringValue(node.id), nodeType = node.nodeType, children = node.childIndexList, countMode = node.conditionSet.conditionCountMode };
                foreach (var c in node.conditionSet.conditionList) n.conditions.Add(RecordPart(c));
                foreach (var info in node.stateInfoList) n.states.Add(RecordState(info));
                g.nodes.Add(n);
            }
            return data;
        }

        // A static quest comes from its asset (a giver's list or Resources/Quests); a generated one is rebuilt.
        public Quest Create()
        {
            if (generated == null)
            {
                var asset = QuestMachine.FindQuestAsset(id);
                return asset != null ? asset.Clone() : null;
            }
            var quest = ScriptableObject.CreateInstance<Quest>();
            quest.name = id;
            quest.id = new StringField(id);
            quest.title = new StringField(generated.title);
            quest.group = new StringField(generated.group);
            quest.labels = generated.labels.ConvertAll(l => new StringField(l));
            quest.isProcedurallyGenerated = true;
            quest.isInstance = true;
            quest.stateInfoList = generated.states.ConvertAll(CreateState);
            quest.nodeList = generated.nodes.ConvertAll(n => new QuestNode
            {
                id = new StringField(n.id), nodeType = n.nodeType, childIndexList = n.children ?? new List<int>(),
                conditionSet = new QuestConditionSet { conditionCountMode = n.countMode, conditionList = n.conditions.ConvertAll(CreatePart<QuestCondition>) },
                stateInfoList = n.states.ConvertAll(CreateState)
            });
            quest.EnsureStructure();
            return quest;
        }

        public void Apply(Quest quest)
        {
            quest.RestoreState(state, nodeStates);
            foreach (var c in counters) quest.GetCounter(c.name)?.SetValue(c.currentValue, QuestCounterSetValueMode.DontInformListeners);
            foreach (var e in tags) quest.tagDictionary.SetTag(e.tag, e.value);
            quest.timesAccepted = timesAccepted;
            quest.showInTrackHUD = showInTrackHUD;
            quest.isTrackable = isTrackable;
            quest.questerID = questerID;
            quest.questGiverID = new StringField(questGiverID);
            quest.greeterID = greeterID;
            quest.greeter = greeter;
        }

        private static Part RecordPart(Object part)
        {
            return part == null ? null : new Part { type = part.GetType().AssemblyQualifiedName, json = SaveSystem.Serialize(part) };
        }

        private static T CreatePart<T>(Part part) where T : ScriptableObject
        {
            var type = part != null ? System.Type.GetType(part.type) : null;
            if (type == null) return null;
            var obj = (T)ScriptableObject.CreateInstance(type);
            SaveSystem.Deserialize(part.json, obj);
            return obj;
        }

        private static StateData RecordState(QuestStateInfo info)
        {
            var s = new StateData();
            foreach (var a in info.actionList) s.actions.Add(RecordPart(a));
            foreach (var set in info.categorizedContentList) s.contents.Add(set.contentList.ConvertAll(RecordPart));
            return s;
        }

        private static QuestStateInfo CreateState(StateData s)
        {
            return new QuestStateInfo
            {
                actionList = s.actions.ConvertAll(CreatePart<QuestAction>),
                categorizedContentList = s.contents.ConvertAll(list => new QuestContentSet { contentList = list.ConvertAll(CreatePart<QuestContent>) })
            };
        }
    }
}
