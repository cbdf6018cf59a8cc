// Stand-in for the Dialogue System's Standard UI: dialogue UI, subtitle and menu panels, response buttons, input field, bark UI.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
    [Serializable]
    public class StandardUIDialogueControls
    {
        public UIPanel mainPanel;
        public StandardUISubtitlePanel[] subtitlePanels = new StandardUISubtitlePanel[0];
        public StandardUISubtitlePanel defaultNPCSubtitlePanel;
        public StandardUISubtitlePanel defaultPCSubtitlePanel;
        public StandardUIMenuPanel defaultMenuPanel;
    }

    // Shows a conversation's lines on subtitle panels and its responses on the menu panel.
    public class StandardDialogueUI : MonoBehaviour
    {
        public StandardUIDialogueControls conversationUIElements = new StandardUIDialogueControls();

        ConversationController controller;
        StandardUISubtitlePanel currentPanel;

        internal void Open(ConversationController conversation)
        {
            controller = conversation;
            Open();
        }

        internal void Close(ConversationController conversation)
        {
            if (controller != conversation) return;
            Close();
            controller = null;
        }

        public virtual void Open()
        {
            gameObject.SetActive(true);
            if (conversationUIElements.mainPanel != null) conversationUIElements.mainPanel.Open();
        }

        public virtual void Close()
        {
            foreach (var p in conversationUIElements.subtitlePanels) if (p != null && p.isOpen) p.Close();
            foreach (var p in new[] { conversationUIElements.defaultNPCSubtitlePanel, conversationUIElements.defaultPCSubtitlePanel }) if (p != null && p.isOpen) p.Close();
            HideResponses();
            currentPanel = null;
            if (conversationUIElements.mainPanel != null) conversationUIElements.mainPanel.Close();
        }

        // The panel of a [panel=N] tag, else of the speaker's DialogueActor, else the default PC or NPC panel.
        protected StandardUISubtitlePanel GetPanel(Subtitle subtitle)
        {
            var c = conversationUIElements;
            int n = subtitle.formattedText.subtitlePanelNumber;
            var actor = subtitle.speakerInfo.transform != null ? subtitle.speakerInfo.transform.GetComponent<DialogueActor>() : null;
            if (n < 0 && actor != null) n = actor.standardDialogueUISettings.subtitlePanelNumber;
            if (n >= 0 && n < c.subtitlePanels.Length && c.subtitlePanels[n] != null) return c.subtitlePanels[n];
            var panel = subtitle.speakerInfo.isPlayer ? c.defaultPCSubtitlePanel : c.defaultNPCSubtitlePanel;
            if (panel != null) return panel;
            int i = subtitle.speakerInfo.isPlayer && c.subtitlePanels.Length > 1 ? 1 : 0;
            return i < c.subtitlePanels.Length ? c.subtitlePanels[i] : null;
        }

        public virtual void ShowSubtitle(Subtitle subtitle)
        {
            var panel = GetPanel(subtitle);
            if (currentPanel != null && currentPanel != panel && currentPanel.isOpen) currentPanel.Close();
            currentPanel = panel;
            if (panel != null) panel.ShowSubtitle(subtitle);
        }

        public virtual void HideSubtitle(Subtitle subtitle)
        {
            var panel = GetPanel(subtitle);
            if (panel != null) panel.HideSubtitle(subtitle);
        }

        /// <summary>
        /// The timeout argument is ignored in this stub, so no response timer ever runs; in the
        /// Dialogue System, a positive timeout starts the menu panel's response timer.
        /// </summary>
        public virtual void ShowResponses(Subtitle subtitle, Response[] responses, float timeout)
        {
            var menu = conversationUIElements.defaultMenuPanel;
            if (menu != null) menu.ShowResponses(subtitle, responses, transform);
        }

        public virtual void HideResponses()
        {
            var menu = conversationUIElements.defaultMenuPanel;
            if (menu != null && menu.isOpen) menu.HideResponses();
        }

        // Ends the current line and goes on with the conversation.
        public virtual void OnContinue() => OnContinueConversation();

        public virtual void OnContinueConversation() => controller?.Continue();

        // A response button was clicked.
        public virtual void OnClick(object data)
        {
            if (data is Response response) controller?.SelectResponse(response);
        }
    }

    public class StandardUISubtitlePanel : UIPanel
    {
        public Image portraitImage;
        public UITextField portraitName = new UITextField();
        public UITextField subtitleText = new UITextField();
        public Button continueButton;

        bool continueHooked;

        public Subtitle currentSubtitle { get; private set; }

        protected TextMeshProTypewriterEffect typewriter => subtitleText?.textMeshProUGUI != null ? subtitleText.textMeshProUGUI.GetComponent<TextMeshProTypewriterEffect>() : null;

        public virtual void ShowSubtitle(Subtitle subtitle)
        {
            currentSubtitle = subtitle;
            Open();
            SetContent(subtitle);
            if (continueButton != null)
            {
                if (!continueHooked) continueButton.onClick.AddListener(OnContinue);
                continueHooked = true;
                continueButton.gameObject.SetActive(true);
            }
        }

        public virtual void HideSubtitle(Subtitle subtitle)
        {
            if (continueButton != null) continueButton.gameObject.SetActive(false);
            var tw = typewriter;
            if (tw != null && tw.isPlaying) tw.Stop();
            currentSubtitle = null;
        }

        public virtual void SetContent(Subtitle subtitle)
        {
            if (portraitName != null) portraitName.text = subtitle.speakerInfo.Name;
            if (portraitImage != null) portraitImage.sprite = subtitle.GetSpeakerPortrait();
            subtitleText.text = subtitle.formattedText.text;
            var tw = typewriter;
            if (tw != null && tw.enabled && tw.gameObject.activeInHierarchy) tw.StartTyping(subtitle.formattedText.text);
        }

        // The continue button: a first click while the text is still typing shows it all, the next goes on.
        public virtual void OnContinue()
        {
            var tw = typewriter;
            if (tw != null && tw.isPlaying)
            {
                tw.Stop();
                return;
            }
            var ui = GetComponentInParent<StandardDialogueUI>();
            if (ui == null) ui = DialogueManager.dialogueUI;
            if (ui != null) ui.OnContinueConversation();
        }
    }

    public class StandardUIMenuPanel : UIPanel
    {
        public Image pcImage;
        public StandardUIResponseButton[] buttons = new StandardUIResponseButton[0];
        public StandardUIResponseButton buttonTemplate;
        public Transform buttonTemplateHolder;
        public Response currentResponse;

        readonly List<StandardUIResponseButton> instantiated = new List<StandardUIResponseButton>();

        // Fills the designed buttons first, then copies of the template, and hides the rest.
        public virtual void ShowResponses(Subtitle subtitle, Response[] responses, Transform target)
        {
            Open();
            foreach (var b in instantiated) if (b != null) Destroy(b.gameObject);
            instantiated.Clear();
            for (int i = 0; i < buttons.Length; i++) if (buttons[i] != null) buttons[i].gameObject.SetActive(false);
            for (int i = 0; i < responses.Length; i++)
            {
                StandardUIResponseButton button;
                if (i < buttons.Length && buttons[i] != null) button = buttons[i];
                else if (buttonTemplate != null)
                {
                    button = Instantiate(buttonTemplate, buttonTemplateHolder != null ? buttonTemplateHolder : buttonTemplate.transform.parent);
                    instantiated.Add(button);
                }
                else break;
                button.gameObject.SetActive(true);
                button.Assign(responses[i], target);
            }
            if (buttonTemplate != null) buttonTemplate.gameObject.SetActive(false);
        }

        public virtual void HideResponses()
        {
            Close();
        }
    }

    public class StandardUIResponseButton : MonoBehaviour, ISelectHandler
    {
        public Button button;
        public UITextField label = new UITextField();
        public Response response;
        public Transform target;

        bool hooked;

        public bool isClickable
        {
            get => button == null || button.interactable;
            set { if (button != null) button.interactable = value; }
        }

        internal void Assign(Response response, Transform target)
        {
            this.response = response;
            this.target = target;
            if (button == null) button = GetComponent<Button>();
            if (button != null && !hooked) button.onClick.AddListener(OnClick);
            hooked = button != null;
            isClickable = response.enabled;
            SetFormattedText(response.formattedText);
        }

        public virtual void SetFormattedText(FormattedText formattedText)
        {
            if (label != null) label.text = formattedText?.text ?? string.Empty;
        }

        public virtual void OnClick()
        {
            if (target == null || response == null) return;
            var ui = target.GetComponent<StandardDialogueUI>();
            if (ui != null) ui.OnClick(response);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            SetCurrentResponse();
        }

        // Remembers this button's response as the menu's current one.
        protected virtual void SetCurrentResponse()
        {
            var menu = GetComponentInParent<StandardUIMenuPanel>();
            if (menu != null) menu.currentResponse = response;
        }
    }

    // A text input panel: StartTextInput shows it, AcceptTextInput hands the text to the caller and hides it.
    public class StandardUIInputField : MonoBehaviour
    {
        public UIInputField inputField = new UIInputField();
        public UITextField label = new UITextField();

        protected bool m_isAwaitingInput;
        Action<string> m_acceptedText;

        protected virtual void OnEnable() { }

        protected virtual void OnDisable() { }

        /// <summary>
        /// This Update is empty in this stub, so no key accepts or cancels the input and only a
        /// call to AcceptTextInput ends it; the Dialogue System's input field checks its accept and
        /// cancel keys each frame.
        /// </summary>
        protected virtual void Update() { }

        public virtual void StartTextInput(string labelText, string text, int maxLength, Action<string> acceptedText)
        {
            if (label != null) label.text = labelText;
            gameObject.SetActive(true);
            inputField.text = text ?? string.Empty;
            if (inputField.textMeshProInputField != null && maxLength > 0) inputField.textMeshProInputField.characterLimit = maxLength;
            m_acceptedText = acceptedText;
            m_isAwaitingInput = true;
            inputField.ActivateInputField();
        }

        public virtual void AcceptTextInput()
        {
            m_isAwaitingInput = false;
            var accepted = m_acceptedText;
            m_acceptedText = null;
            accepted?.Invoke(inputField.text);
            gameObject.SetActive(false);
        }
    }

    // A speaker's bark text: shown (typed if a typewriter is under it) for some seconds, then hidden.
    public class StandardBarkUI : MonoBehaviour
    {
        public UITextField barkText = new UITextField();
        public float duration = 4;

        float remaining = -1;

        public bool isPlaying => remaining >= 0;

        public virtual void Bark(Subtitle subtitle)
        {
            gameObject.SetActive(true);
            barkText.text = subtitle.formattedText.text;
            var tw = GetComponentInChildren<TextMeshProTypewriterEffect>();
            if (tw != null) tw.StartTyping(subtitle.formattedText.text);
            remaining = duration;
        }

        void Update()
        {
            if (remaining < 0) return;
            remaining -= DialogueTime.deltaTime;
            if (remaining >= 0) return;
            remaining = -1;
            gameObject.SetActive(false);
        }
    }
}
