// Stand-in for the Dialogue System's conversation engine: model (entries, links, Lua conditions), states, controller.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class CharacterInfo
    {
        public int id;
        public string nameInDatabase;
        public string Name;
        public bool isPlayer;
        public Transform transform;
        public Sprite portrait;

        public CharacterInfo(int id, string nameInDatabase, Transform transform, bool isPlayer)
        {
            this.id = id;
            this.nameInDatabase = nameInDatabase ?? string.Empty;
            this.transform = transform;
            this.isPlayer = isPlayer;
            var display = DialogueLua.GetLocalizedActorField(this.nameInDatabase, "Display Name").asString;
            Name = string.IsNullOrEmpty(display) ? this.nameInDatabase : display;
            var actor = transform != null ? transform.GetComponent<DialogueActor>() : null;
            // In this stub the portrait comes only from a DialogueActor's sprite. The Dialogue
            // System's CharacterInfo falls back to the actor's portrait in the database when the
            // GameObject has none.
            if (actor != null) portrait = actor.spritePortrait;
        }
    }

    public class FormattedText
    {
        public string text;
        public int subtitlePanelNumber = -1;

        // Applies the markup tags [var=Name], [lua(code)] and [panel=N] (which picks a subtitle panel).
        public static FormattedText Parse(string raw)
        {
            // This stub handles only these three tags, so any other markup stays in the text as
            // written. The Dialogue System's parser also reads tags such as [pic=#], [em#] and
            // [position=#] and removes them from the shown text.
            var ft = new FormattedText();
            raw ??= string.Empty;
            raw = Regex.Replace(raw, @"\[panel=(\d+)\]", m => { ft.subtitlePanelNumber = int.Parse(m.Groups[1].Value); return string.Empty; });
            raw = Regex.Replace(raw, @"\[var=([^\]]+)\]", m => DialogueLua.GetVariable(m.Groups[1].Value).asString);
            raw = Regex.Replace(raw, @"\[lua\((.*?)\)\]", m => Lua.Run("return " + m.Groups[1].Value).asString);
            ft.text = raw.Trim();
            return ft;
        }
    }

    public class Subtitle
    {
        public CharacterInfo speakerInfo;
        public CharacterInfo listenerInfo;
        public FormattedText formattedText;
        public string sequence;
        public DialogueEntry dialogueEntry;

        public Subtitle(CharacterInfo speakerInfo, CharacterInfo listenerInfo, FormattedText formattedText, string sequence, DialogueEntry dialogueEntry)
        {
            this.speakerInfo = speakerInfo;
            this.listenerInfo = listenerInfo;
            this.formattedText = formattedText;
            this.sequence = sequence;
            this.dialogueEntry = dialogueEntry;
        }

        public Sprite GetSpeakerPortrait() => speakerInfo?.portrait;
    }

    public class Response
    {
        public FormattedText formattedText;
        public DialogueEntry destinationEntry;
        public bool enabled = true;

        public Response(FormattedText formattedText, DialogueEntry destinationEntry)
        {
            this.formattedText = formattedText;
            this.destinationEntry = destinationEntry;
        }
    }

    public class ConversationState
    {
        public Subtitle subtitle;
        public Response[] npcResponses;
        public Response[] pcResponses;

        public bool hasNPCResponse => npcResponses.Length > 0;
        public bool hasPCResponses => pcResponses.Length > 0;
        public bool hasAnyResponses => hasNPCResponse || hasPCResponses;
    }

    public class ConversationModel
    {
        readonly DialogueDatabase database;
        readonly Transform actor, conversant;
        readonly Dictionary<int, CharacterInfo> characters = new Dictionary<int, CharacterInfo>();

        public Conversation conversation { get; }
        public CharacterInfo ActorInfo { get; }
        public CharacterInfo ConversantInfo { get; }
        public ConversationState firstState { get; }
        public bool hasValidEntry => firstState != null && firstState.hasAnyResponses;

        public ConversationModel(DialogueDatabase database, string title, Transform actor, Transform conversant, int initialDialogueEntryID = -1, bool skipExecution = false)
        {
            this.database = database;
            conversation = database != null ? database.GetConversation(title) : null;
            if (conversation == null) return;
            this.actor = actor;
            this.conversant = conversant;
            ActorInfo = database.GetActor(conversation.ActorID) != null ? GetCharacterInfo(conversation.ActorID)
                : new CharacterInfo(0, DialogueActor.GetActorName(actor), actor, false);
            ConversantInfo = database.GetActor(conversation.ConversantID) != null ? GetCharacterInfo(conversation.ConversantID)
                : new CharacterInfo(0, DialogueActor.GetActorName(conversant), conversant, false);
            var start = initialDialogueEntryID >= 0 ? conversation.GetDialogueEntry(initialDialogueEntryID) : conversation.GetFirstDialogueEntry();
            if (start != null) firstState = GetState(start, skipExecution);
        }

        public bool IsPlayer(int actorID) => database.GetActor(actorID)?.IsPlayer ?? false;

        // An actor of the database, placed on the conversation's actor or conversant, on a DialogueActor of that name, or
        // on the participant of its side; an unknown actor is the conversant.
        public CharacterInfo GetCharacterInfo(int actorID)
        {
            if (characters.TryGetValue(actorID, out var info)) return info;
            var a = database.GetActor(actorID);
            if (a == null) return ConversantInfo ?? new CharacterInfo(0, DialogueActor.GetActorName(conversant), conversant, false);
            var t = actorID == conversation.ActorID ? actor : actorID == conversation.ConversantID ? conversant
                : Matches(actor, a.Name) ? actor : Matches(conversant, a.Name) ? conversant : DialogueActor.FindActorTransform(a.Name);
            if (t == null) t = a.IsPlayer ? actor : conversant;
            info = new CharacterInfo(actorID, a.Name, t, a.IsPlayer);
            characters[actorID] = info;
            return info;
        }

        static bool Matches(Transform t, string actorName) => t != null && DialogueActor.GetActorName(t) == actorName;

        // Entering an entry runs its script, then its links are followed to the next lines and responses.
        public ConversationState GetState(DialogueEntry entry, bool skipExecution = false)
        {
            if (!skipExecution) Lua.Run(entry.userScript);
            var npc = new List<Response>();
            var pc = new List<Response>();
            Evaluate(entry, npc, pc, 0);
            var text = FormattedText.Parse(entry.LocalizedText(false));
            var speaker = GetCharacterInfo(entry.actorID);
            var listener = entry.conversantID != entry.actorID && database.GetActor(entry.conversantID) != null
                ? GetCharacterInfo(entry.conversantID) : speaker == ActorInfo ? ConversantInfo : ActorInfo;
            return new ConversationState
            {
                subtitle = new Subtitle(speaker, listener, text, entry.Sequence, entry),
                npcResponses = npc.ToArray(),
                pcResponses = pc.ToArray()
            };
        }

        void Evaluate(DialogueEntry entry, List<Response> npc, List<Response> pc, int depth)
        {
            foreach (var link in entry.outgoingLinks)
            {
                var next = database.GetDialogueEntry(link, entry.conversationID);
                // In this stub a false condition always blocks the link, and link priorities are
                // never compared. The Dialogue System keeps only the links of the highest priority
                // that has valid links. It also honours an entry's Passthrough setting, which
                // follows on through an entry whose condition is false.
                if (next == null || !Lua.IsTrue(next.conditionsString)) continue;
                if (next.isGroup)
                {
                    if (depth < 16) Evaluate(next, npc, pc, depth + 1);
                    continue;
                }
                if (IsPlayer(next.actorID))
                {
                    var menu = next.LocalizedText(true);
                    pc.Add(new Response(FormattedText.Parse(string.IsNullOrEmpty(menu) ? next.LocalizedText(false) : menu), next));
                }
                else npc.Add(new Response(FormattedText.Parse(next.LocalizedText(false)), next));
            }
        }
    }

    public class ConversationController
    {
        readonly DialogueSystemController system;
        Sequencer sequencer;
        bool showingSubtitle;

        public ConversationModel conversationModel { get; }
        public ConversationState currentState { get; private set; }
        public bool isActive { get; private set; }
        public CharacterInfo conversantInfo => conversationModel.ConversantInfo;
        StandardDialogueUI ui => system.dialogueUI;
        DisplaySettings settings => system.displaySettings;

        public ConversationController(ConversationModel model, DialogueSystemController system)
        {
            conversationModel = model;
            this.system = system;
        }

        internal void Start()
        {
            isActive = true;
            sequencer = system.gameObject.AddComponent<Sequencer>();
            sequencer.finished += OnSequenceFinished;
            if (ui != null) ui.Open(this);
            GotoState(conversationModel.firstState);
        }

        void GotoState(ConversationState state)
        {
            if (!isActive) return;
            currentState = state;
            system.currentConversationState = state;
            var entry = state.subtitle.dialogueEntry;
            var isPlayer = state.subtitle.speakerInfo.isPlayer;
            var hasContent = !string.IsNullOrEmpty(state.subtitle.formattedText.text) || !string.IsNullOrEmpty(entry.Sequence);
            if (entry.isRoot || entry.isGroup || !hasContent || (isPlayer && !settings.subtitleSettings.showPCSubtitlesDuringLine))
            {
                FollowUp();
                return;
            }
            showingSubtitle = true;
            system.Inform("OnConversationLine", state.subtitle, state.subtitle.speakerInfo.transform, state.subtitle.listenerInfo.transform);
            if (!isActive || currentState != state) return;
            if (ui != null) ui.ShowSubtitle(state.subtitle);
            var s = settings.subtitleSettings;
            var end = Mathf.Max(s.minSubtitleSeconds, state.subtitle.formattedText.text.Length / Mathf.Max(1f, s.subtitleCharsPerSecond));
            var seq = string.IsNullOrEmpty(state.subtitle.sequence) ? settings.cameraSettings.defaultSequence : state.subtitle.sequence;
            seq = seq.Replace("{{default}}", settings.cameraSettings.defaultSequence).Replace("{{end}}", end.ToString(CultureInfo.InvariantCulture));
            sequencer.PlaySequence(seq, state.subtitle.speakerInfo.transform, state.subtitle.listenerInfo.transform);
        }

        void OnSequenceFinished()
        {
            if (showingSubtitle && settings.subtitleSettings.continueButton != DisplaySettings.SubtitleSettings.ContinueButtonMode.Always) Continue();
        }

        // The current line is done (continue clicked, or its sequence ended): go on to what follows it.
        public void Continue()
        {
            if (!isActive || !showingSubtitle) return;
            showingSubtitle = false;
            sequencer.Stop();
            if (ui != null) ui.HideSubtitle(currentState.subtitle);
            FollowUp();
        }

        void FollowUp()
        {
            var state = currentState;
            if (state.hasNPCResponse)
            {
                GotoState(conversationModel.GetState(state.npcResponses[0].destinationEntry));
            }
            else if (state.hasPCResponses)
            {
                if (state.pcResponses.Length == 1 && !settings.inputSettings.alwaysForceResponseMenu)
                {
                    SelectResponse(state.pcResponses[0]);
                    return;
                }
                system.Inform("OnConversationResponseMenu", state.pcResponses, system.currentActor, system.currentConversant);
                if (isActive && currentState == state && ui != null) ui.ShowResponses(state.subtitle, state.pcResponses, 0);
            }
            else Stop();
        }

        public void SelectResponse(Response response)
        {
            if (!isActive || response == null || !Array.Exists(currentState.pcResponses, r => r == response)) return;
            if (ui != null) ui.HideResponses();
            GotoState(conversationModel.GetState(response.destinationEntry));
        }

        public void Stop()
        {
            if (!isActive) return;
            isActive = false;
            showingSubtitle = false;
            if (sequencer != null)
            {
                sequencer.Stop();
                UnityEngine.Object.Destroy(sequencer);
            }
            if (ui != null) ui.Close(this);
            system.OnConversationEnded(this);
        }
    }

    public class ActiveConversationRecord
    {
        public Transform actor;
        public Transform conversant;
        public ConversationController conversationController;
    }
}
