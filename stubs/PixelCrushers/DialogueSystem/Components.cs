// Stand-in for the Dialogue System's scene components: actor, trigger, events, idle bark, typewriter, Lua console (keys and typed text from the simulated keyboard).
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace PixelCrushers.DialogueSystem
{
    // Names a GameObject as a database actor and gives its portrait and bark UI.
    public class DialogueActor : MonoBehaviour
    {
        [Serializable]
        public class BarkUISettings
        {
            public StandardBarkUI barkUI;
        }

        [Serializable]
        public class StandardDialogueUISettings
        {
            public int subtitlePanelNumber = -1;
        }

        internal static readonly List<DialogueActor> registered = new List<DialogueActor>();

        public string actor;
        public Sprite spritePortrait;
        public BarkUISettings barkUISettings = new BarkUISettings();
        public StandardDialogueUISettings standardDialogueUISettings = new StandardDialogueUISettings();

        protected virtual void OnEnable()
        {
            if (!registered.Contains(this)) registered.Add(this);
        }

        protected virtual void OnDisable()
        {
            registered.Remove(this);
        }

        public string GetActorName() => string.IsNullOrEmpty(actor) ? name : actor;

        internal static string GetActorName(Transform t)
        {
            if (t == null) return string.Empty;
            var a = t.GetComponent<DialogueActor>();
            return a != null ? a.GetActorName() : t.name;
        }

        internal static Transform FindActorTransform(string actorName)
        {
            var a = registered.Find(r => r != null && r.GetActorName() == actorName);
            if (a != null) return a.transform;
            var go = GameObject.Find(actorName);
            return go != null ? go.transform : null;
        }
    }

    [Serializable]
    public class Condition
    {
        public string[] luaConditions = new string[0];

        public bool IsTrue(Transform interactor) => Array.TrueForAll(luaConditions, c => Lua.IsTrue(c));
    }

    public enum DialogueSystemTriggerEvent { OnUse, OnStart, None }

    // Starts its conversation when used (OnUse message) or on start, if its condition is true.
    public class DialogueSystemTrigger : MonoBehaviour
    {
        public DialogueSystemTriggerEvent trigger = DialogueSystemTriggerEvent.OnUse;
        public Condition condition = new Condition();
        public string conversation;
        public Transform conversationActor;
        public Transform conversationConversant;
        public int startConversationEntryID = -1;

        void Start()
        {
            if (trigger == DialogueSystemTriggerEvent.OnStart) Fire(null);
        }

        public void OnUse(Transform actor)
        {
            if (trigger == DialogueSystemTriggerEvent.OnUse) Fire(actor);
        }

        // The interactor is the actor unless one is assigned; this object is the conversant unless one is assigned.
        public void Fire(Transform interactor)
        {
            if (string.IsNullOrEmpty(conversation) || !condition.IsTrue(interactor)) return;
            DialogueManager.StartConversation(conversation,
                conversationActor != null ? conversationActor : interactor,
                conversationConversant != null ? conversationConversant : transform,
                startConversationEntryID);
        }
    }

    [Serializable]
    public class TransformEvent : UnityEvent<Transform> { }

    [Serializable]
    public class ConversationEvents
    {
        public TransformEvent onConversationStart = new TransformEvent();
        public TransformEvent onConversationEnd = new TransformEvent();
    }

    // Turns the conversation messages this object receives into UnityEvents.
    public class DialogueSystemEvents : MonoBehaviour
    {
        [Serializable]
        public class ConversationEvents : PixelCrushers.DialogueSystem.ConversationEvents { }

        public ConversationEvents conversationEvents = new ConversationEvents();

        void OnConversationStart(Transform actor) => conversationEvents.onConversationStart.Invoke(actor);

        void OnConversationEnd(Transform actor) => conversationEvents.onConversationEnd.Invoke(actor);
    }

    // Barks its conversation every minSeconds..maxSeconds of dialogue time while enabled.
    public class BarkOnIdle : MonoBehaviour
    {
        public string conversation;
        public float minSeconds = 5;
        public float maxSeconds = 10;
        public Transform target;

        float remaining = -1;

        void OnEnable() => remaining = -1;

        void Update()
        {
            if (remaining < 0) remaining = UnityEngine.Random.Range(minSeconds, maxSeconds);
            remaining -= DialogueTime.deltaTime;
            if (remaining >= 0) return;
            remaining = -1;
            if (!string.IsNullOrEmpty(conversation)) DialogueManager.Bark(conversation, transform, target);
        }
    }

    // Types the text of the TextMeshPro text on its GameObject, charactersPerSecond, in dialogue time.
    public class TextMeshProTypewriterEffect : MonoBehaviour
    {
        public float charactersPerSecond = 50;
        public UnityEvent onBegin = new UnityEvent();
        public UnityEvent onCharacter = new UnityEvent();
        public UnityEvent onEnd = new UnityEvent();

        string fullText = string.Empty;
        float typed;

        public bool isPlaying { get; private set; }

        TMP_Text textComponent => GetComponent<TMP_Text>();

        public virtual void StartTyping(string text, int fromIndex = 0)
        {
            fullText = text ?? string.Empty;
            typed = Mathf.Clamp(fromIndex, 0, fullText.Length);
            isPlaying = true;
            var t = textComponent;
            if (t != null)
            {
                t.text = fullText;
                t.maxVisibleCharacters = (int)typed;
            }
            onBegin.Invoke();
            if (typed >= fullText.Length) Stop();
        }

        // Stops typing and shows the whole text.
        public virtual void Stop()
        {
            if (!isPlaying) return;
            isPlaying = false;
            var t = textComponent;
            if (t != null) t.maxVisibleCharacters = 99999;
            onEnd.Invoke();
        }

        void Update()
        {
            if (!isPlaying) return;
            int before = (int)typed;
            typed = Mathf.Min(fullText.Length, typed + charactersPerSecond * DialogueTime.deltaTime);
            for (int i = before; i < (int)typed; i++) onCharacter.Invoke();
            var t = textComponent;
            if (t != null) t.maxVisibleCharacters = (int)typed;
            if ((int)typed >= fullText.Length) Stop();
        }
    }

    // A console that runs typed Lua while visible; each run adds the code and its result to the output.
    // The toggle key pressed while the modifier is held opens or closes it; while open, typed text goes
    // into its input and the run key runs that line.
    public class LuaConsole : MonoBehaviour
    {
        public string modifierKey = "<Keyboard>/ctrl";
        public string toggleKey = "<Keyboard>/backquote";
        public string runKey = "<Keyboard>/enter";
        public string input = string.Empty;
        public List<string> output = new List<string>();

        bool m_visible, toggleHeld, runHeld;

        void OnEnable() => Keyboard.current.onTextInput += OnTextInput;

        void OnDisable() => Keyboard.current.onTextInput -= OnTextInput;

        void OnTextInput(char c)
        {
            if (m_visible && !char.IsControl(c)) input += c;
        }

        void Update()
        {
            if (Down(toggleKey, ref toggleHeld) && InputSystem.Resolve(modifierKey).IsPressed()) visible = !visible;
            if (Down(runKey, ref runHeld)) RunInput();
        }

        // True on the frame the key goes down.
        static bool Down(string path, ref bool held)
        {
            bool was = held;
            held = InputSystem.Resolve(path).IsPressed();
            return held && !was;
        }

        public bool visible
        {
            get => m_visible;
            set => SetVisible(value);
        }

        protected virtual void SetVisible(bool newValue)
        {
            m_visible = newValue;
        }

        public void RunInput()
        {
            if (!m_visible || string.IsNullOrEmpty(input)) return;
            Lua.Result result;
            try
            {
                result = Lua.Run("return " + input, false, true);
            }
            catch (Exception)
            {
                result = Lua.Run(input, true);
            }
            output.Add("> " + input);
            output.Add(result.asString);
            input = string.Empty;
        }
    }
}
