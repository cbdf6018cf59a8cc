// Stand-in for Quest Machine's condition, action and content sub-assets, with the message, counter and Lua kinds.
using UnityEngine;
using PixelCrushers.DialogueSystem;

namespace PixelCrushers.QuestMachine
{
    public enum QuestMessageParticipant { Any, Quester, QuestGiver, Other }

    public abstract class QuestCondition : ScriptableObject
    {
        protected bool alreadyTrue;
        private System.Action trueAction;

        [field: System.NonSerialized] public Quest quest { get; internal set; }
        [field: System.NonSerialized] public QuestNode questNode { get; internal set; }

        public virtual void StartChecking(System.Action trueAction)
        {
            this.trueAction = trueAction;
            alreadyTrue = false;
        }

        public virtual void StopChecking()
        {
        }

        public void SetTrue()
        {
            if (alreadyTrue) return;
            alreadyTrue = true;
            trueAction?.Invoke();
        }

        public virtual string GetEditorName()
        {
            return GetType().Name;
        }
    }

    // True when the message (and parameter, if set) arrives from the required sender to the required target.
    public class MessageQuestCondition : QuestCondition, IMessageHandler
    {
        public QuestMessageParticipant senderSpecifier;
        public StringField senderID;
        public QuestMessageParticipant targetSpecifier;
        public StringField targetID;
        public StringField message;
        public StringField parameter;

        public override void StartChecking(System.Action trueAction)
        {
            base.StartChecking(trueAction);
            MessageSystem.AddListener(this, StringField.GetStringValue(message), StringField.GetStringValue(parameter));
        }

        public override void StopChecking()
        {
            base.StopChecking();
            MessageSystem.RemoveListener(this);
        }

        public void OnMessage(MessageArgs messageArgs)
        {
            if (!Matches(senderSpecifier, senderID, messageArgs.sender) || !Matches(targetSpecifier, targetID, messageArgs.target)) return;
            StopChecking();
            SetTrue();
        }

        private bool Matches(QuestMessageParticipant specifier, StringField participantID, object who)
        {
            string required = specifier == QuestMessageParticipant.Quester ? quest?.questerID
                : specifier == QuestMessageParticipant.QuestGiver ? StringField.GetStringValue(quest?.questGiverID)
                : specifier == QuestMessageParticipant.Other ? StringField.GetStringValue(participantID) : null;
            if (specifier == QuestMessageParticipant.Any || string.IsNullOrEmpty(required)) return true;
            if (who is QuestListContainer container) return StringField.GetStringValue(container.id) == required;
            if (who is Component component) return component.name == required;
            if (who is Object obj) return obj.name == required;
            return who != null && who.ToString() == required;
        }
    }

    // True when the quest's counter reaches the required value.
    public class CounterQuestCondition : QuestCondition
    {
        public string counterName;
        public int requiredCounterValue;
        private QuestCounter counter;

        public override void StartChecking(System.Action trueAction)
        {
            base.StartChecking(trueAction);
            counter = quest != null ? quest.GetCounter(counterName) : null;
            if (counter == null) return;
            counter.changed += Check;
            Check(counter);
        }

        public override void StopChecking()
        {
            base.StopChecking();
            if (counter != null) counter.changed -= Check;
        }

        private void Check(QuestCounter c)
        {
            // This stub checks only whether the counter is at least the required value. Quest
            // Machine's counter condition can also be set to another comparison, such as at most.
            if (c.currentValue < requiredCounterValue) return;
            StopChecking();
            SetTrue();
        }
    }

    public abstract class QuestAction : ScriptableObject
    {
        [field: System.NonSerialized] public Quest quest { get; internal set; }
        [field: System.NonSerialized] public QuestNode questNode { get; internal set; }

        public virtual void Execute()
        {
        }

        public virtual string GetEditorName()
        {
            return GetType().Name;
        }
    }

    public class LuaQuestAction : QuestAction
    {
        public string luaCode;

        public override void Execute()
        {
            base.Execute();
            if (!string.IsNullOrEmpty(luaCode)) Lua.Run(luaCode);
        }
    }

    public abstract class QuestContent : ScriptableObject
    {
        public virtual StringField originalText => null;
    }

    public class BodyTextQuestContent : QuestContent
    {
        public StringField bodyText;

        public override StringField originalText => bodyText;
    }
}
