// Stand-in for the Dialogue System's DialogueManager facade and the DialogueSystemController component behind it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    [Serializable]
    public class DisplaySettings
    {
        [Serializable]
        public class SubtitleSettings
        {
            public enum ContinueButtonMode { Never, Always }

            /// <summary>
            /// Only Never and Always exist in this stub; the Dialogue System's continue button
            /// setting has further modes, such as Optional.
            /// </summary>
            public ContinueButtonMode continueButton = ContinueButtonMode.Never;
            public bool showPCSubtitlesDuringLine;
            public float subtitleCharsPerSecond = 30;
            public float minSubtitleSeconds = 2;
        }

        [Serializable]
        public class InputSettings
        {
            public bool alwaysForceResponseMenu = true;
        }

        [Serializable]
        public class CameraSettings
        {
            public string defaultSequence = "Delay({{end}})";
        }

        [Serializable]
        public class LocalizationSettings
        {
            public string language = string.Empty;
            public TextTable textTable;
        }

        public SubtitleSettings subtitleSettings = new SubtitleSettings();
        public InputSettings inputSettings = new InputSettings();
        public CameraSettings cameraSettings = new CameraSettings();
        public LocalizationSettings localizationSettings = new LocalizationSettings();
    }

    public static class DialogueManager
    {
        internal static DialogueSystemController s_instance;
        internal static bool isPaused;

        public static DialogueSystemController instance
        {
            get
            {
                if (s_instance == null) s_instance = UnityEngine.Object.FindObjectOfType<DialogueSystemController>();
                return s_instance;
            }
        }

        public static DialogueSystemController Instance => instance;
        static bool HasInstance => instance != null;
        public static DialogueDatabase masterDatabase => HasInstance ? instance.masterDatabase : null;
        public static DisplaySettings displaySettings => instance.displaySettings;
        public static StandardDialogueUI dialogueUI => HasInstance ? instance.dialogueUI : null;
        public static bool isConversationActive => HasInstance && instance.isConversationActive;
        public static bool IsConversationActive => isConversationActive;
        public static Transform currentActor => HasInstance ? instance.currentActor : null;
        public static Transform currentConversant => HasInstance ? instance.currentConversant : null;
        public static Transform CurrentConversant => currentConversant;
        public static ConversationState currentConversationState => HasInstance ? instance.currentConversationState : null;

        public static void StartConversation(string title, Transform actor = null, Transform conversant = null, int initialDialogueEntryID = -1)
        {
            if (HasInstance) instance.StartConversation(title, actor, conversant, initialDialogueEntryID);
        }

        public static void StopConversation()
        {
            if (HasInstance) instance.StopConversation();
        }

        public static void StopAllConversations()
        {
            if (HasInstance) instance.StopAllConversations();
        }

        public static bool ConversationHasValidEntry(string title, Transform actor = null, Transform conversant = null)
        {
            return HasInstance && new ConversationModel(instance.masterDatabase, title, actor, conversant, -1, true).hasValidEntry;
        }

        public static void Bark(string conversationTitle, Transform speaker, Transform listener = null)
        {
            if (HasInstance) instance.Bark(conversationTitle, speaker, listener);
        }

        public static void BarkString(string barkText, Transform speaker, Transform listener = null, string sequence = null)
        {
            if (HasInstance) instance.BarkString(barkText, speaker, listener, sequence);
        }

        public static Sequencer PlaySequence(string sequence, Transform speaker = null, Transform listener = null)
        {
            var sequencer = instance.gameObject.AddComponent<Sequencer>();
            sequencer.destroyWhenDone = true;
            sequencer.PlaySequence(sequence, speaker, listener);
            return sequencer;
        }

        // Pausing stops the dialogue clock: sequences and typewriters wait.
        public static void Pause() => isPaused = true;

        public static void Unpause() => isPaused = false;

        public static void SetLanguage(string language)
        {
            Localization.Language = language ?? string.Empty;
            if (HasInstance) instance.displaySettings.localizationSettings.language = Localization.Language;
            UILocalizationManager.instance.currentLanguage = Localization.Language;
        }

        public static string GetLocalizedText(string s) => HasInstance ? instance.GetLocalizedText(s) : s;

        internal static void ResetState()
        {
            Lua.Reset();
            s_instance = null;
            isPaused = false;
            Localization.Language = string.Empty;
            Sequencer.playing.Clear();
            DialogueActor.registered.Clear();
        }
    }

    public class DialogueSystemController : MonoBehaviour
    {
        public DialogueDatabase initialDatabase;
        public DisplaySettings displaySettings = new DisplaySettings();
        public StandardDialogueUI dialogueUI;
        public bool allowSimultaneousConversations;
        public bool dontDestroyOnLoad = true;

        readonly List<ActiveConversationRecord> records = new List<ActiveConversationRecord>();
        DialogueDatabase database;

        public event Action<Transform> conversationEnded;

        // The assigned database, else the asset Resources/DialogueDatabase, else an empty one; its actors and variables go to Lua.
        public DialogueDatabase masterDatabase
        {
            get
            {
                if (database == null || (initialDatabase != null && database != initialDatabase)) LoadDatabase();
                return database;
            }
        }

        public ActiveConversationRecord activeConversation => records.Count > 0 ? records[records.Count - 1] : null;
        public ConversationController conversationController => activeConversation?.conversationController;
        public ConversationModel conversationModel => conversationController?.conversationModel;
        public bool isConversationActive => records.Count > 0;
        public Transform currentActor { get; private set; }
        public Transform currentConversant { get; private set; }
        public ConversationState currentConversationState { get; internal set; }

        void Awake()
        {
            // This stub always destroys a second controller; the Dialogue System does so only
            // while its option to allow only one instance is on.
            if (DialogueManager.s_instance != null && DialogueManager.s_instance != this)
            {
                Destroy(gameObject);
                return;
            }
            DialogueManager.s_instance = this;
            if (dontDestroyOnLoad && transform.parent == null) DontDestroyOnLoad(gameObject);
            if (dialogueUI == null) dialogueUI = GetComponentInChildren<StandardDialogueUI>(true);
            if (!string.IsNullOrEmpty(displaySettings.localizationSettings.language)) Localization.Language = displaySettings.localizationSettings.language;
            LoadDatabase();
        }

        void LoadDatabase()
        {
            database = initialDatabase != null ? initialDatabase : Resources.Load<DialogueDatabase>("DialogueDatabase");
            if (database == null) database = ScriptableObject.CreateInstance<DialogueDatabase>();
            foreach (var c in database.conversations) foreach (var e in c.dialogueEntries) e.conversationID = c.id;
            DialogueLua.AddDatabase(database);
        }

        public string GetLocalizedText(string s)
        {
            var table = displaySettings.localizationSettings.textTable;
            return table != null && table.HasField(s) ? table.GetFieldTextForLanguage(s, Localization.Language) : s;
        }

        public void StartConversation(string title, Transform actor, Transform conversant, int initialDialogueEntryID = -1)
        {
            if (isConversationActive && !allowSimultaneousConversations)
            {
                Debug.LogWarning("StartConversation(" + title + "): a conversation is already running.");
                return;
            }
            var model = new ConversationModel(masterDatabase, title, actor != null ? actor : transform, conversant != null ? conversant : transform, initialDialogueEntryID);
            if (model.conversation == null)
            {
                Debug.LogWarning("StartConversation: no conversation " + title + " in the database.");
                return;
            }
            if (!model.hasValidEntry) return;
            currentActor = model.ActorInfo.transform;
            currentConversant = model.ConversantInfo.transform;
            var controller = new ConversationController(model, this);
            records.Add(new ActiveConversationRecord { actor = currentActor, conversant = currentConversant, conversationController = controller });
            Inform("OnConversationStart", null, currentActor, currentConversant);
            controller.Start();
        }

        public void StopConversation() => activeConversation?.conversationController.Stop();

        public void StopAllConversations()
        {
            foreach (var r in records.ToArray()) r.conversationController.Stop();
        }

        internal void OnConversationEnded(ConversationController controller)
        {
            var record = records.Find(r => r.conversationController == controller);
            if (record == null) return;
            records.Remove(record);
            currentActor = record.actor;
            currentConversant = record.conversant;
            Inform("OnConversationEnd", null, record.actor, record.conversant);
            conversationEnded?.Invoke(record.actor);
            if (!isConversationActive) currentConversationState = null;
        }

        // Sends a message to both participants (and their children) and to this object. For start and end
        // (argument null), each participant receives the other one and this object the actor.
        internal void Inform(string message, object argument, Transform actor, Transform conversant)
        {
            var sent = new List<GameObject>();
            Send(actor, message, argument ?? conversant, sent);
            Send(conversant, message, argument ?? actor, sent);
            Send(transform, message, argument ?? actor, sent);
        }

        static void Send(Transform target, string message, object argument, List<GameObject> sent)
        {
            if (target == null || sent.Contains(target.gameObject)) return;
            sent.Add(target.gameObject);
            target.BroadcastMessage(message, argument, SendMessageOptions.DontRequireReceiver);
        }

        public void Bark(string conversationTitle, Transform speaker, Transform listener = null)
        {
            var model = new ConversationModel(masterDatabase, conversationTitle, listener, speaker);
            var first = model.firstState;
            if (first == null || !first.hasNPCResponse) return;
            var pick = first.npcResponses[UnityEngine.Random.Range(0, first.npcResponses.Length)];
            BarkSubtitle(model.GetState(pick.destinationEntry).subtitle, speaker, listener);
        }

        public void BarkString(string barkText, Transform speaker, Transform listener = null, string sequence = null)
        {
            var speakerInfo = new CharacterInfo(0, DialogueActor.GetActorName(speaker), speaker, false);
            var listenerInfo = new CharacterInfo(0, DialogueActor.GetActorName(listener), listener, false);
            BarkSubtitle(new Subtitle(speakerInfo, listenerInfo, FormattedText.Parse(barkText), sequence, null), speaker, listener);
        }

        // A bark tells the speaker and listener (OnBarkLine) and shows on the speaker's bark UI.
        void BarkSubtitle(Subtitle subtitle, Transform speaker, Transform listener)
        {
            if (speaker == null) return;
            var sent = new List<GameObject>();
            Send(speaker, "OnBarkLine", subtitle, sent);
            Send(listener, "OnBarkLine", subtitle, sent);
            var actor = speaker.GetComponent<DialogueActor>();
            var barkUI = actor != null && actor.barkUISettings.barkUI != null ? actor.barkUISettings.barkUI : speaker.GetComponentInChildren<StandardBarkUI>(true);
            if (barkUI != null) barkUI.Bark(subtitle);
            if (!string.IsNullOrEmpty(subtitle.sequence)) DialogueManager.PlaySequence(subtitle.sequence, speaker, listener);
        }
    }
}
