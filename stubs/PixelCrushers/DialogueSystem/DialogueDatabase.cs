// Stand-in for the Dialogue System's dialogue database asset: actors, variables, conversations of linked entries.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    [Serializable]
    public class Field
    {
        public string title;
        public string value;

        internal static string Lookup(List<Field> fields, string title)
        {
            if (fields != null) foreach (var f in fields) if (f.title == title) return f.value;
            return null;
        }
    }

    [Serializable]
    public class Actor
    {
        public int id;
        /// <summary>
        /// Name and IsPlayer are plain fields in this stub, unrelated to the fields list; in the
        /// Dialogue System they read the Name and IsPlayer fields, and Conversation.Title and an
        /// entry's DialogueText, MenuText and Sequence likewise read fields of their own.
        /// </summary>
        public string Name;
        public bool IsPlayer;
        public List<Field> fields = new List<Field>();
    }

    [Serializable]
    public class Variable
    {
        public string Name;
        public string InitialValue;
    }

    [Serializable]
    public class Link
    {
        public int destinationConversationID;
        public int destinationDialogueID;
    }

    [Serializable]
    public class DialogueEntry
    {
        public int id;
        public int conversationID;
        public int actorID;
        public int conversantID;
        public string DialogueText;
        public string MenuText;
        public string Sequence;
        public string conditionsString;
        public string userScript;
        public bool isRoot;
        public bool isGroup;
        public List<Link> outgoingLinks = new List<Link>();
        public List<Field> fields = new List<Field>();

        // Text in the current language: a field titled with the language code ("Menu Text xx" for menus), else the default.
        internal string LocalizedText(bool menu)
        {
            var lang = Localization.Language;
            var t = string.IsNullOrEmpty(lang) ? null : Field.Lookup(fields, menu ? "Menu Text " + lang : lang);
            return string.IsNullOrEmpty(t) ? (menu ? MenuText : DialogueText) ?? string.Empty : t;
        }
    }

    [Serializable]
    public class Conversation
    {
        public int id;
        public string Title;
        public int ActorID;
        public int ConversantID;
        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();

        public DialogueEntry GetDialogueEntry(int entryID) => dialogueEntries.Find(e => e.id == entryID);

        public DialogueEntry GetFirstDialogueEntry() => dialogueEntries.Find(e => e.isRoot) ?? GetDialogueEntry(0)
            ?? (dialogueEntries.Count > 0 ? dialogueEntries[0] : null);
    }

    public class DialogueDatabase : ScriptableObject
    {
        public List<Actor> actors = new List<Actor>();
        public List<Variable> variables = new List<Variable>();
        public List<Conversation> conversations = new List<Conversation>();

        public Actor GetActor(int id) => actors.Find(a => a.id == id);

        public Conversation GetConversation(string title) => conversations.Find(c => c.Title == title);

        public Conversation GetConversation(int id) => conversations.Find(c => c.id == id);

        // The entry a link leads to; a destination conversation of 0 means the link's own conversation.
        public DialogueEntry GetDialogueEntry(Link link, int originConversationID)
        {
            var c = GetConversation(link.destinationConversationID != 0 ? link.destinationConversationID : originConversationID);
            return c?.GetDialogueEntry(link.destinationDialogueID);
        }
    }
}
