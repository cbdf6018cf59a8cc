// Stand-in for the Input System's PlayerInput ("Send Messages" behaviour, action maps, control schemes) and InputValue.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        internal object v;
        public bool isPressed => Get<float>() >= 0.5f;
        public T Get<T>() where T : struct => As<T>(v);

        internal static T As<T>(object v) => v is T t ? t : typeof(T) == typeof(bool) && v is float f ? (T)(object)(f >= 0.5f) : default;
    }

    public class PlayerInput : MonoBehaviour
    {
        internal static readonly List<PlayerInput> players = new List<PlayerInput>();
        [SerializeField] InputActionAsset m_Actions;
        [SerializeField] string m_DefaultActionMap;
        InputActionMap map;
        bool on;

        public class ControlsChangedEvent : UnityEvent<PlayerInput> { }

        public ControlsChangedEvent controlsChangedEvent { get; } = new ControlsChangedEvent();
        public int playerIndex { get; private set; } = -1;
        public string currentControlScheme { get; private set; }
        public bool inputIsActive => map != null && map.enabled;

        public string defaultActionMap
        {
            get => m_DefaultActionMap;
            set => m_DefaultActionMap = value;
        }

        // Setting it enables the new asset's default map (the first map when none is named) if this component is enabled.
        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                DeactivateInput();
                map = null;
                m_Actions = value;
                if (on)
                    Init();
            }
        }

        public InputActionMap currentActionMap
        {
            get => map;
            set
            {
                if (map != value)
                    map?.Disable();
                map = value;
                map?.Enable();
            }
        }

        public static PlayerInput GetPlayerByIndex(int playerIndex) => players.Find(p => p.playerIndex == playerIndex);

        void OnEnable()
        {
            for (playerIndex = 0; GetPlayerByIndex(playerIndex) != null; playerIndex++) { }
            players.Add(this);
            on = true;
            Init();
        }

        void OnDisable()
        {
            DeactivateInput();
            players.Remove(this);
            playerIndex = -1;
            on = false;
        }

        void Init()
        {
            if (m_Actions == null)
                return;
            if (string.IsNullOrEmpty(currentControlScheme))
                m_Actions.mask = currentControlScheme = m_Actions.controlSchemes?.FirstOrDefault()?.name;
            ActivateInput();
        }

        public void ActivateInput()
        {
            if (m_Actions != null)
                currentActionMap = map ?? m_Actions.FindActionMap(m_DefaultActionMap ?? "") ?? m_Actions.mapList.FirstOrDefault();
        }

        public void DeactivateInput() => map?.Disable();

        public void SwitchCurrentActionMap(string mapNameOrId) => currentActionMap = m_Actions.FindActionMap(mapNameOrId, true);

        /// <summary>
        /// The devices argument is ignored. Only the scheme and its binding mask change, whereas
        /// the Input System also pairs the given devices with the player.
        /// </summary>
        public void SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices) =>
            SetScheme(m_Actions.controlSchemes?.Find(s => string.Equals(s.name, controlScheme, StringComparison.OrdinalIgnoreCase))?.name
                ?? throw new ArgumentException("No control scheme '" + controlScheme + "' in " + m_Actions.name));

        public bool SwitchCurrentControlScheme(params InputDevice[] devices)
        {
            string s = m_Actions?.SchemeFor(currentControlScheme, devices);
            if (s != null)
                SetScheme(s);
            return s != null;
        }

        void SetScheme(string s)
        {
            if (s == currentControlScheme)
                return;
            m_Actions.mask = currentControlScheme = s;
            controlsChangedEvent.Invoke(this);
            Send("OnControlsChanged", this);
        }

        // A control of device d was actuated: switch to a scheme that takes it.
        internal static void DeviceUsed(InputDevice d)
        {
            foreach (PlayerInput p in players.ToArray())
                if (p.inputIsActive && p.m_Actions.SchemeFor(p.currentControlScheme, d) is string s)
                    p.SetScheme(s);
        }

        // "Send Messages": On<Action>(InputValue) when an action of the current map performs, and when a value action goes back to rest.
        internal static void Dispatch(InputAction a, Phase ph)
        {
            if (ph == Phase.Performed || ph == Phase.Canceled && a.type != "Button")
                foreach (PlayerInput p in players.ToArray())
                    if (p.map == a.actionMap)
                        p.Send("On" + a.name.Replace(" ", ""), new InputValue { v = a.val });
        }

        void Send(string method, object arg)
        {
            foreach (MonoBehaviour c in GetComponents<MonoBehaviour>())
                EngineCore.Call(c, method, arg, true);
        }
    }
}
