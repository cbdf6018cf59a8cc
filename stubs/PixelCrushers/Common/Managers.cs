// Stand-in for Pixel Crushers' InputDeviceManager (input actions by name) and UILocalizationManager (current language, text table).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace PixelCrushers
{
    public class InputDeviceManager : MonoBehaviour
    {
        private static readonly Dictionary<string, InputAction> s_actions = new Dictionary<string, InputAction>();

        public static void RegisterInputAction(string name, InputAction action)
        {
            s_actions[name] = action;
        }

        public static void UnregisterInputAction(string name)
        {
            s_actions.Remove(name);
        }

        // True on the frame the input action registered under this name is pressed.
        public static bool IsButtonDown(string buttonName)
        {
            return !string.IsNullOrEmpty(buttonName) && s_actions.TryGetValue(buttonName, out var action) && action != null && action.WasPressedThisFrame();
        }

        internal static void Reset()
        {
            s_actions.Clear();
        }
    }

    public class UILocalizationManager : MonoBehaviour
    {
        private static UILocalizationManager s_instance;

        public TextTable textTable;
        [SerializeField] private string m_currentLanguage = string.Empty;

        // The manager in the scene, or a new one when there is none.
        public static UILocalizationManager instance
        {
            get
            {
                if (s_instance == null) s_instance = FindObjectOfType<UILocalizationManager>();
                if (s_instance == null) s_instance = new GameObject("UI Localization Manager").AddComponent<UILocalizationManager>();
                return s_instance;
            }
        }

        public string currentLanguage
        {
            get { return m_currentLanguage; }
            set { m_currentLanguage = value ?? string.Empty; }
        }

        private void Awake()
        {
            if (s_instance == null) s_instance = this;
        }

        internal static void Reset()
        {
            s_instance = null;
        }
    }
}
