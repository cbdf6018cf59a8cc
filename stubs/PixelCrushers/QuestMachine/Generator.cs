// Stand-in for Quest Machine's quest generator, smallest form: the most urgent entity's first action becomes a one-step quest.
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.QuestMachine
{
    public class Faction : ScriptableObject
    {
    }

    public class EntityType : ScriptableObject
    {
        public Faction faction;
        public Sprite image;
        public List<UrgencyFunction> urgencyFunctions = new List<UrgencyFunction>();
        public List<Action> actions = new List<Action>();
    }

    public abstract class UrgencyFunction : ScriptableObject
    {
        public virtual string typeName => GetType().Name;

        public abstract float Compute(WorldModel worldModel);
    }

    [System.Serializable]
    public class ActionCompletion
    {
        public StringField senderID;
        public StringField targetID;
        public StringField message;
    }

    [System.Serializable]
    public class ActionStateText
    {
        public StringField dialogueText;
        public StringField journalText;
        public StringField hudText;
    }

    public class Action : ScriptableObject
    {
        public ActionCompletion completion = new ActionCompletion();
        public ActionStateText activeText = new ActionStateText();
    }

    public class Fact
    {
        public EntityType entityType;
        public QuestDomain domain;
    }

    public class WorldModel
    {
        public Fact observer;
    }

    public class PlanStep
    {
        public Fact fact;
        public Action action;
    }

    public class QuestEntity : MonoBehaviour
    {
        public EntityType entityType;
    }

    public class QuestDomain : MonoBehaviour
    {
        public List<QuestEntity> entities = new List<QuestEntity>();
    }

    public abstract class RewardSystem : MonoBehaviour
    {
        public abstract int DetermineReward(int points, Quest quest, EntityType entityType);
    }

    [System.Serializable]
    public class QuestGenerator
    {
        public PlanToQuestBuilder planToQuestBuilder = new PlanToQuestBuilder();
    }

    public class QuestGeneratorEntity : MonoBehaviour
    {
        public QuestDomain[] domains = new QuestDomain[0];
        public StringField questGroup;
        public QuestGenerator questGenerator = new QuestGenerator();
        public bool isGenerating { get; private set; }
        private static int generatedCount;

        public QuestListContainer questListContainer => GetComponent<QuestListContainer>();

        internal static void Reset()
        {
            generatedCount = 0;
        }

        // Scores every entity of the domains with its type's urgency functions (the observer is that entity),
        // plans the most urgent one's first action, builds the quest and adds it to this object's quest list.
        public void GenerateQuest()
        {
            // The search, the build and the add all happen within this one call, so isGenerating
            // is true only while it runs. Quest Machine's generator instead spreads its planning
            // over several frames and hands back the finished quest later.
            if (isGenerating) return;
            isGenerating = true;
            try
            {
                Fact best = null;
                float bestUrgency = 0;
                var facts = new List<Fact>();
                foreach (var domain in domains)
                {
                    if (domain == null) continue;
                    foreach (var entity in domain.entities)
                    {
                        if (entity != null && entity.entityType != null && entity.isActiveAndEnabled) facts.Add(new Fact { entityType = entity.entityType, domain = domain });
                    }
                }
                foreach (var fact in facts)
                {
                    if (fact.entityType.actions.Find(a => a != null) == null) continue;
                    var worldModel = new WorldModel { observer = fact };
                    foreach (var urgencyFunction in fact.entityType.urgencyFunctions)
                    {
                        if (urgencyFunction == null) continue;
                        float urgency = urgencyFunction.Compute(worldModel);
                        if (urgency > bestUrgency)
                        {
                            bestUrgency = urgency;
                            best = fact;
                        }
                    }
                }
                if (best == null) return;
                var plan = new List<PlanStep> { new PlanStep { fact = best, action = best.entityType.actions.Find(a => a != null) } };
                var builder = questGenerator.planToQuestBuilder ?? new PlanToQuestBuilder();
                string questID = best.entityType.name + "_Order_" + (++generatedCount);
                var quest = builder.CreateQuest(this, questID, best, plan, Mathf.RoundToInt(bestUrgency));
                if (quest != null && questListContainer != null) questListContainer.AddQuest(quest);
            }
            finally
            {
                isGenerating = false;
            }
        }
    }

    // Builds a quest in code: start node, condition nodes, success node.
    public class QuestBuilder
    {
        public Quest quest { get; }

        public QuestBuilder(string id, string title, string group)
        {
            quest = ScriptableObject.CreateInstance<Quest>();
            quest.name = id;
            quest.id = new StringField(id);
            quest.title = new StringField(title);
            quest.group = new StringField(group);
            quest.isInstance = true;
            quest.EnsureStructure();
            AddNode("Start", QuestNodeType.Start);
        }

        internal QuestNode AddNode(string id, QuestNodeType nodeType)
        {
            var node = new QuestNode { id = new StringField(id), nodeType = nodeType };
            if (quest.nodeList.Count > 0) quest.nodeList[quest.nodeList.Count - 1].childIndexList.Add(quest.nodeList.Count);
            quest.nodeList.Add(node);
            quest.EnsureStructure();
            return node;
        }

        public void AddMessageCondition(QuestNode node, QuestMessageParticipant senderSpecifier, StringField senderID, QuestMessageParticipant targetSpecifier,
            StringField targetID, StringField message, StringField parameter)
        {
            var condition = ScriptableObject.CreateInstance<MessageQuestCondition>();
            condition.senderSpecifier = senderSpecifier;
            condition.senderID = senderID;
            condition.targetSpecifier = targetSpecifier;
            condition.targetID = targetID;
            condition.message = message;
            condition.parameter = parameter;
            node.conditionSet.conditionList.Add(condition);
        }

        public QuestContent CreateBodyContent(string text)
        {
            var content = ScriptableObject.CreateInstance<BodyTextQuestContent>();
            content.name = "text";
            content.bodyText = new StringField(text);
            return content;
        }
    }

    // Turns a plan into a quest: rewards first (they label the quest), then one condition node per step.
    public class PlanToQuestBuilder
    {
        public virtual Quest CreateQuest(QuestGeneratorEntity entity, string questID, Fact target, List<PlanStep> plan, int points)
        {
            string targetEntity = target.entityType.name;
            string domainName = target.domain != null ? target.domain.name : string.Empty;
            var questBuilder = new QuestBuilder(questID, targetEntity, StringField.GetStringValue(entity.questGroup));
            var quest = questBuilder.quest;
            quest.isProcedurallyGenerated = true;
            quest.icon = target.entityType.image;
            quest.questGiverID = new StringField(StringField.GetStringValue(entity.questListContainer?.id));
            foreach (var rewardSystem in entity.GetComponents<RewardSystem>()) points = rewardSystem.DetermineReward(points, quest, target.entityType);
            var counterNames = new HashSet<string>();
            var goal = plan[plan.Count - 1];
            for (int i = 0; i < plan.Count; i++)
            {
                var step = plan[i];
                var node = questBuilder.AddNode(step.action.name, QuestNodeType.Condition);
                AddStepCondition(questBuilder, node, targetEntity, targetEntity, domainName, counterNames, out string counterName, out int requiredCounterValue, goal, step);
                var state = QuestStateInfo.GetStateInfo(node.stateInfoList, QuestNodeState.Active);
                AddStepNodeText(questBuilder, node, state, targetEntity, targetEntity, domainName, counterName, requiredCounterValue, step, step.action.activeText, i == plan.Count - 1);
            }
            questBuilder.AddNode("Success", QuestNodeType.Success);
            return quest;
        }

        /// <summary>
        /// Every step gets a message condition here, and the counter outputs stay empty and 0; the
        /// goal, descriptor, domain and counter-name set are not used. In Quest Machine an action's
        /// completion can instead be counter-based, so that the step requires a quest counter to
        /// reach a value.
        /// </summary>
        protected virtual void AddStepCondition(QuestBuilder questBuilder, QuestNode conditionNode, string targetEntity, string targetDescriptor,
            string domainName, HashSet<string> counterNames, out string counterName, out int requiredCounterValue, PlanStep goal, PlanStep step)
        {
            counterName = string.Empty;
            requiredCounterValue = 0;
            var completion = step.action.completion;
            questBuilder.AddMessageCondition(conditionNode, QuestMessageParticipant.Any, completion.senderID, QuestMessageParticipant.Any, completion.targetID,
                completion.message, new StringField(targetEntity));
        }

        protected virtual void AddStepNodeText(QuestBuilder questBuilder, QuestNode conditionNode, QuestStateInfo state, string targetEntity,
            string targetDescriptor, string domainName, string counterName, int requiredCounterValue, PlanStep step, ActionStateText actionStateText, bool isLastStepCompletion = false)
        {
            if (actionStateText == null) return;
            var texts = new[] { actionStateText.dialogueText, actionStateText.journalText, actionStateText.hudText };
            for (int i = 0; i < texts.Length; i++)
            {
                string text = StringField.GetStringValue(texts[i]);
                if (string.IsNullOrEmpty(text)) continue;
                text = text.Replace("{TARGETENTITY}", targetEntity).Replace("{DOMAIN}", domainName);
                state.categorizedContentList[i].contentList.Add(questBuilder.CreateBodyContent(text));
            }
        }
    }
}

namespace PixelCrushers.QuestMachine.Wrappers
{
    public class EntityType : PixelCrushers.QuestMachine.EntityType
    {
    }
}

namespace PixelCrushers.QuestMachineAddOns
{
    internal class Placeholder
    {
    }
}

namespace PixelCrushers.QuestMachine.Examples
{
    internal class Placeholder
    {
    }
}
