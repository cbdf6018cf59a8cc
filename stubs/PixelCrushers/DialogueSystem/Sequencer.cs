// Stand-in for the Dialogue System's sequencer: plays sequences of commands, found by name as SequencerCommand<Name>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    // The dialogue clock: unscaled time that stands still while the DialogueManager is paused.
    internal static class DialogueTime
    {
        public static float deltaTime => DialogueManager.isPaused ? 0 : Time.unscaledDeltaTime;
    }

    // Plays "Command(args)[@seconds|@Message(m)][->Message(m)]; ..." with optional "required" before a command.
    // Built in: Delay(s), WaitForMessage(m), None(), Continue(), TextInput(panelName, label, variable[, maxLength]).
    public class Sequencer : MonoBehaviour
    {
        internal static readonly List<Sequencer> playing = new List<Sequencer>();
        static readonly Dictionary<string, Type> commandTypes = new Dictionary<string, Type>();

        class Command
        {
            public string name;
            public string[] args;
            public bool required;
            public float time;
            public string waitMessage, endMessage, waitFor;
            public float until = -1;
            public bool done;
            public SequencerCommand component;
        }

        readonly List<Command> pending = new List<Command>();
        readonly List<Command> active = new List<Command>();
        float elapsed;
        int generation;
        internal bool destroyWhenDone;
        internal event Action finished;

        public Transform speaker { get; private set; }
        public Transform listener { get; private set; }
        public bool isPlaying { get; private set; }

        public static void Message(string message)
        {
            foreach (var s in playing.ToArray()) s.OnSequencerMessage(message);
        }

        public void PlaySequence(string sequence, Transform speaker = null, Transform listener = null)
        {
            Stop();
            this.speaker = speaker;
            this.listener = listener;
            elapsed = 0;
            pending.AddRange(Parse(sequence));
            isPlaying = true;
            playing.Add(this);
            Step();
        }

        // Stops at once: pending "required" commands still run, running commands are destroyed.
        public void Stop()
        {
            if (!isPlaying) return;
            isPlaying = false;
            generation++;
            playing.Remove(this);
            var required = pending.FindAll(c => c.required);
            pending.Clear();
            foreach (var c in active) if (c.component != null) Destroy(c.component);
            active.Clear();
            foreach (var c in required) Begin(c);
        }

        void Update()
        {
            if (!isPlaying) return;
            elapsed += DialogueTime.deltaTime;
            Step();
        }

        void OnSequencerMessage(string message)
        {
            foreach (var c in pending) if (c.waitMessage == message) { c.waitMessage = null; c.time = elapsed; }
            foreach (var c in active) if (c.waitFor == message) c.done = true;
            Step();
        }

        void Step()
        {
            int gen = generation;
            foreach (var c in pending.ToArray())
            {
                if (c.waitMessage != null || c.time > elapsed || !pending.Remove(c)) continue;
                active.Add(c);
                Begin(c);
                if (gen != generation) return;
            }
            foreach (var c in active.ToArray())
            {
                bool over = c.done || (c.until >= 0 ? elapsed >= c.until : c.waitFor == null && (c.component == null || c.component.finished));
                if (!over || !active.Remove(c)) continue;
                if (c.endMessage != null) Message(c.endMessage);
                if (gen != generation) return;
            }
            if (!isPlaying || pending.Count > 0 || active.Count > 0) return;
            isPlaying = false;
            generation++;
            playing.Remove(this);
            finished?.Invoke();
            if (destroyWhenDone) Destroy(this);
        }

        void Begin(Command c)
        {
            // Only these five names are handled inside this stub, and any other name has to be a
            // SequencerCommand class; the Dialogue System's own sequencer also handles commands
            // such as SetActive and SendMessage itself.
            switch (c.name)
            {
                case "Delay":
                    c.until = elapsed + (float)Arg(c, 0, 0);
                    break;
                case "WaitForMessage":
                    c.waitFor = c.args.Length > 0 ? c.args[0] : string.Empty;
                    break;
                case "None":
                case "":
                    c.done = true;
                    break;
                case "Continue":
                    c.done = true;
                    if (DialogueManager.dialogueUI != null) DialogueManager.dialogueUI.OnContinueConversation();
                    break;
                case "TextInput":
                    BeginTextInput(c);
                    break;
                default:
                    var type = FindCommandType(c.name);
                    if (type == null)
                    {
                        Debug.LogWarning("Sequencer: no command " + c.name + " (neither built in nor a SequencerCommand" + c.name + " class).");
                        c.done = true;
                        return;
                    }
                    SequencerCommand.next = new SequencerCommand.Setup { sequencer = this, parameters = c.args, speaker = speaker, listener = listener };
                    try
                    {
                        c.component = (SequencerCommand)gameObject.AddComponent(type);
                    }
                    finally
                    {
                        SequencerCommand.next = null;
                    }
                    break;
            }
        }

        // Shows the named StandardUIInputField (else the first in the scene) and sets the Lua variable to the accepted text.
        void BeginTextInput(Command c)
        {
            var go = c.args.Length > 0 ? GameObject.Find(c.args[0]) : null;
            var field = go != null ? go.GetComponent<StandardUIInputField>() : null;
            if (field == null) field = FindObjectOfType<StandardUIInputField>(true);
            var variable = c.args.Length > 2 ? c.args[2] : string.Empty;
            if (field == null)
            {
                c.done = true;
                return;
            }
            c.until = float.MaxValue; // held until the text is accepted
            int gen = generation;
            field.StartTextInput(c.args.Length > 1 ? c.args[1] : string.Empty, DialogueLua.GetVariable(variable).asString, (int)Arg(c, 3, 0), text =>
            {
                DialogueLua.SetVariable(variable, text);
                c.done = true;
                if (gen == generation) Step();
            });
        }

        static double Arg(Command c, int i, double defaultValue)
        {
            return i < c.args.Length && double.TryParse(c.args[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : defaultValue;
        }

        static Type FindCommandType(string name)
        {
            if (commandTypes.TryGetValue(name, out var found)) return found;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (var t in types)
                {
                    if (t != null && t.Name == "SequencerCommand" + name && typeof(SequencerCommand).IsAssignableFrom(t) && !t.IsAbstract) found = t;
                }
                if (found != null) break;
            }
            if (found != null) commandTypes[name] = found;
            return found;
        }

        static List<Command> Parse(string sequence)
        {
            var list = new List<Command>();
            foreach (var part in Split(sequence ?? string.Empty, ';'))
            {
                var s = part.Trim();
                if (s.Length == 0) continue;
                var c = new Command();
                if (s.StartsWith("required ")) { c.required = true; s = s.Substring(9).TrimStart(); }
                int open = s.IndexOf('(');
                int close = open < 0 ? -1 : Closing(s, open);
                c.name = (open < 0 ? s : s.Substring(0, open)).Trim();
                var args = open < 0 || close < 0 ? new List<string>() : Split(s.Substring(open + 1, close - open - 1), ',');
                c.args = args.ConvertAll(Unquote).ToArray();
                var rest = close < 0 ? string.Empty : s.Substring(close + 1);
                int arrow = rest.IndexOf("->");
                if (arrow >= 0)
                {
                    c.endMessage = MessageOf(rest.Substring(arrow + 2));
                    rest = rest.Substring(0, arrow);
                }
                rest = rest.Trim();
                if (rest.StartsWith("@"))
                {
                    var at = rest.Substring(1).Trim();
                    if (at.StartsWith("Message")) c.waitMessage = MessageOf(at);
                    else float.TryParse(at, NumberStyles.Float, CultureInfo.InvariantCulture, out c.time);
                }
                if (c.name.Length > 0) list.Add(c);
            }
            return list;
        }

        static string MessageOf(string s)
        {
            s = s.Trim();
            int open = s.IndexOf('(');
            int close = s.LastIndexOf(')');
            return Unquote(open >= 0 && close > open ? s.Substring(open + 1, close - open - 1) : s);
        }

        static int Closing(string s, int open)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = open; i < s.Length; i++)
            {
                if (s[i] == '"') quoted = !quoted;
                else if (!quoted && s[i] == '(') depth++;
                else if (!quoted && s[i] == ')' && --depth == 0) return i;
            }
            return -1;
        }

        static List<string> Split(string s, char separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '"') quoted = !quoted;
                else if (!quoted && s[i] == '(') depth++;
                else if (!quoted && s[i] == ')') depth--;
                else if (!quoted && depth == 0 && s[i] == separator)
                {
                    parts.Add(s.Substring(start, i - start));
                    start = i + 1;
                }
            }
            if (s.Length > 0) parts.Add(s.Substring(start));
            return parts;
        }

        static string Unquote(string s)
        {
            s = s.Trim();
            return s.Length >= 2 && (s[0] == '"' || s[0] == '\'') && s[s.Length - 1] == s[0] ? s.Substring(1, s.Length - 2) : s;
        }
    }
}

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    // Base of sequencer command components: parameters, speaker and listener are set before Awake runs.
    public class SequencerCommand : MonoBehaviour
    {
        internal class Setup
        {
            public Sequencer sequencer;
            public string[] parameters;
            public Transform speaker, listener;
        }

        internal static Setup next;
        internal bool finished;

        public Sequencer sequencer { get; private set; }
        public Transform speaker { get; private set; }
        public Transform listener { get; private set; }
        public string[] parameters { get; private set; } = new string[0];

        public SequencerCommand()
        {
            if (next == null) return;
            sequencer = next.sequencer;
            parameters = next.parameters;
            speaker = next.speaker;
            listener = next.listener;
        }

        protected string GetParameter(int i, string defaultValue = null) => i < parameters.Length ? parameters[i] : defaultValue;

        protected int GetParameterAsInt(int i, int defaultValue = 0) =>
            int.TryParse(GetParameter(i), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;

        protected float GetParameterAsFloat(int i, float defaultValue = 0) =>
            float.TryParse(GetParameter(i), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;

        protected bool GetParameterAsBool(int i, bool defaultValue = false) => bool.TryParse(GetParameter(i), out var v) ? v : defaultValue;

        // "speaker", "listener", empty (the default subject, else the speaker), or the name of an actor or GameObject.
        protected Transform GetSubject(int i, Transform defaultSubject = null)
        {
            var s = GetParameter(i);
            if (string.IsNullOrEmpty(s)) return defaultSubject != null ? defaultSubject : speaker;
            if (string.Equals(s, "speaker", StringComparison.OrdinalIgnoreCase)) return speaker;
            if (string.Equals(s, "listener", StringComparison.OrdinalIgnoreCase)) return listener;
            return DialogueActor.FindActorTransform(s) ?? defaultSubject;
        }

        protected void Stop()
        {
            finished = true;
            Destroy(this);
        }
    }
}
