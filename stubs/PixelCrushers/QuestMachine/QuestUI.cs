// Stand-in for Quest Machine's Unity UI: journal, quest dialogue, name buttons, HUD and indicators (plain).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PixelCrushers.QuestMachine
{
    public delegate void ToggleChangedDelegate(bool value, object data);

    public interface IQuestHUD
    {
        void Repaint(QuestListContainer container);
    }

    public class UnityUIButtonTemplate : MonoBehaviour
    {
        public Button button;
        public Image icon;
        public UITextField text;

        public void Assign(Sprite iconSprite, int count, string buttonText)
        {
            if (icon != null) icon.sprite = iconSprite;
            if (text != null) text.text = buttonText;
        }
    }

    public class UnityUIToggleTemplate : MonoBehaviour
    {
        public Toggle toggle;
        private object data;
        private ToggleChangedDelegate toggleChanged;

        public void Assign(bool visible, bool isOn, object data, ToggleChangedDelegate toggleChanged)
        {
            gameObject.SetActive(visible);
            this.toggleChanged = null;
            this.data = data;
            if (toggle == null) return;
            toggle.isOn = isOn;
            toggle.onValueChanged.RemoveListener(OnToggle);
            toggle.onValueChanged.AddListener(OnToggle);
            this.toggleChanged = toggleChanged;
        }

        private void OnToggle(bool value)
        {
            toggleChanged?.Invoke(value, data);
        }
    }

    public class UnityUIQuestNameButtonTemplate : MonoBehaviour
    {
        public UnityUIButtonTemplate buttonTemplate;
        public UnityUIToggleTemplate trackToggleTemplate;

        public virtual void Awake()
        {
        }

        public virtual void Assign(Quest quest, ToggleChangedDelegate trackToggleDelegate)
        {
            if (quest == null) return;
            if (buttonTemplate != null) buttonTemplate.Assign(quest.icon, 1, StringField.GetStringValue(quest.title));
            if (trackToggleTemplate != null) trackToggleTemplate.Assign(quest.GetState() == QuestState.Active && quest.isTrackable, quest.showInTrackHUD, quest, trackToggleDelegate);
        }
    }

    // Lists the journal's quests as name buttons (active first, by group) and shows the selected one.
    public class UnityUIQuestJournalUI : MonoBehaviour
    {
        public UIPanel mainPanel;
        public RectTransform questSelectionContentContainer;
        public RectTransform questDetailsContentContainer;
        public UnityUIQuestNameButtonTemplate questNameButtonTemplate;
        public UnityUIQuestNameButtonTemplate completedQuestNameButtonTemplate;
        protected QuestJournal questJournal;
        protected Quest selectedQuest;

        public bool isVisible { get; private set; }

        public void Show(QuestJournal journal)
        {
            questJournal = journal;
            isVisible = true;
            if (mainPanel != null) mainPanel.Open();
            else gameObject.SetActive(true);
            Repaint();
        }

        public void Hide()
        {
            isVisible = false;
            if (mainPanel != null) mainPanel.Close();
            else gameObject.SetActive(false);
        }

        public void Toggle(QuestJournal journal)
        {
            if (isVisible && questJournal == journal) Hide();
            else Show(journal);
        }

        public void Repaint()
        {
            if (questJournal == null || questSelectionContentContainer == null) return;
            foreach (Transform child in questSelectionContentContainer)
            {
                if (IsTemplate(child.gameObject)) continue;
                Destroy(child.gameObject);
            }
            var groupNames = new List<string>();
            int numGroupless = 0;
            foreach (var quest in questJournal.questList)
            {
                if (quest == null) continue;
                string groupName = StringField.GetStringValue(quest.group);
                if (string.IsNullOrEmpty(groupName)) numGroupless++;
                else if (!groupNames.Contains(groupName)) groupNames.Add(groupName);
            }
            AddQuestsToUI(groupNames, numGroupless);
            RepaintSelectedQuest();
        }

        private bool IsTemplate(GameObject go)
        {
            return (questNameButtonTemplate != null && go == questNameButtonTemplate.gameObject)
                || (completedQuestNameButtonTemplate != null && go == completedQuestNameButtonTemplate.gameObject);
        }

        protected virtual void AddQuestsToUI(List<string> groupNames, int numGroupless)
        {
            foreach (var groupName in groupNames) AddQuestsToUI(questJournal.questList, groupName, questSelectionContentContainer);
            if (numGroupless > 0) AddQuestsToUI(questJournal.questList, string.Empty, questSelectionContentContainer);
        }

        protected virtual void AddQuestsToUI(List<Quest> quests, string requiredGroupName, RectTransform container)
        {
            AddQuestsToUI(quests, requiredGroupName, container, true);
            AddQuestsToUI(quests, requiredGroupName, container, false);
        }

        protected virtual void AddQuestsToUI(List<Quest> quests, string requiredGroupName, RectTransform container, bool onlyAddActive)
        {
            foreach (var quest in quests)
            {
                if (quest == null || (quest.GetState() == QuestState.Active) != onlyAddActive) continue;
                if (StringField.GetStringValue(quest.group) == (requiredGroupName ?? string.Empty)) AddQuestToUI(quest, container);
            }
        }

        protected void AddQuestToUI(Quest quest, RectTransform container)
        {
            var template = quest.GetState() != QuestState.Active && completedQuestNameButtonTemplate != null ? completedQuestNameButtonTemplate : questNameButtonTemplate;
            if (template == null) return;
            var item = Instantiate(template, container);
            item.gameObject.SetActive(true);
            item.Assign(quest, OnToggleTracking);
            var button = item.buttonTemplate != null ? item.buttonTemplate.button : null;
            if (button != null) button.onClick.AddListener(() => SelectQuest(quest));
        }

        public void SelectQuest(Quest quest)
        {
            selectedQuest = quest;
            RepaintSelectedQuest();
        }

        /// <summary>
        /// This is empty in this stub, so selecting a quest only stores it and no details are
        /// drawn; Quest Machine's journal UI shows the selected quest's journal content in the
        /// details panel.
        /// </summary>
        protected virtual void RepaintSelectedQuest()
        {
        }

        private void OnToggleTracking(bool value, object data)
        {
            if (!(data is Quest quest)) return;
            quest.showInTrackHUD = value;
            if (value && questJournal != null) questJournal.CheckTrackingToggles(StringField.GetStringValue(quest.id));
            if (questJournal != null) questJournal.RepaintUIs();
        }
    }

    // Shows a quest offered by a giver; Accept passes it to the giver's accept handler.
    public class UnityUIQuestDialogueUI : MonoBehaviour
    {
        public UIPanel uiPanel;
        public Button backButton;
        public Button acceptButton;
        public Button declineButton;
        protected Quest selectedQuest;
        protected QuestParameterDelegate acceptHandler;

        /// <summary>
        /// This stub only opens the panel and sets the buttons, and shows none of the quest's text;
        /// Quest Machine's dialogue UI displays the offered quest's dialogue content.
        /// </summary>
        internal void ShowQuest(Quest quest, QuestParameterDelegate acceptHandler)
        {
            selectedQuest = quest;
            this.acceptHandler = acceptHandler;
            if (uiPanel != null) uiPanel.Open();
            SetControlButtons(false, acceptHandler != null, acceptHandler != null);
        }

        public void SetControlButtons(bool back, bool accept, bool decline)
        {
            if (backButton != null) backButton.gameObject.SetActive(back);
            if (acceptButton != null) acceptButton.gameObject.SetActive(accept);
            if (declineButton != null) declineButton.gameObject.SetActive(decline);
        }

        public void AcceptQuest()
        {
            var quest = selectedQuest;
            if (quest != null) acceptHandler?.Invoke(quest);
        }

        public void Hide()
        {
            if (uiPanel != null) uiPanel.Close();
        }
    }

    // Keeps the tracked active quests of the container it was last repainted with.
    public class UnityUIQuestHUD : MonoBehaviour, IQuestHUD
    {
        public List<Quest> trackedQuests { get; } = new List<Quest>();

        /// <summary>
        /// This stub only rebuilds the trackedQuests list and draws nothing; Quest Machine's HUD
        /// displays the HUD content of the tracked quests.
        /// </summary>
        public void Repaint(QuestListContainer container)
        {
            trackedQuests.Clear();
            if (container == null) return;
            trackedQuests.AddRange(container.questList.FindAll(q => q != null && q.showInTrackHUD && q.GetState() == QuestState.Active));
        }
    }

    // One indicator object per quest state, shown or hidden.
    public class QuestIndicatorUI : MonoBehaviour
    {
        public List<GameObject> indicators = new List<GameObject>();

        public void SetIndicator(QuestState state, bool value)
        {
            int i = (int)state;
            if (i < indicators.Count && indicators[i] != null) indicators[i].SetActive(value);
        }
    }

    public class QuestIndicatorManager : MonoBehaviour
    {
    }
}
