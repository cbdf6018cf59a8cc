/*
 * Drives the general tab of the settings window. On enable it rebuilds the language, resolution,
 * refresh rate and screen mode dropdowns from the current state, loads the saved record and
 * applies it to the static settings it mirrors, then pushes those values into the toggles and
 * slider. UI events call the Change and Set handlers, which write straight to the screen, camera,
 * localization and feature flags. On disable, RecordSettingsData reads those values back into a
 * GeneralSettingsData record and stores it as JSON under one key through SettingsStorer. Language
 * changes go through the static SetLanguage, which relabels the tab and raises OnChangedLanguage
 * so enabled instances translate their dropdown entries.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem.UI;
using System.Collections.Generic;
using PixelCrushers.QuestMachine;

/// <summary>
/// Serialized with JsonUtility. The initializers are the values a fresh record starts with, and
/// modified tells ApplyData whether to use the stored fields or the built-in defaults.
/// </summary>
[Serializable]
public class GeneralSettingsData
{
    public string language = "English";
    /// <summary>
    /// Written by RecordSettingsData as the current resolution's text with its spaces removed.
    /// </summary>
    public string resolution = "1980x1080";
    public bool fullscreen = true;
    public bool showButtonPrompts = true;
    public float cameraZoom = 0;
    /// <summary>
    /// An offset added to each registered text's base font size, so 0 leaves texts at their base
    /// size.
    /// </summary>
    public float uiScale = 0;
    public bool screenshake = true;
    public bool rumble = true;
    public bool showTutorial = true;
    /// <summary>
    /// RecordSettingsData always sets this, so any record it saves is applied as stored. A record
    /// with false makes ApplyData use defaults for everything except the save slot.
    /// </summary>
    public bool modified = false;

    /// <summary>
    /// Restored into GameManager on every load that finds saved data, whether or not modified is
    /// set.
    /// </summary>
    public int lastSaveSlotUsed = 0;
}

public class GeneralSettingsManager : MonoBehaviour
{
    [SerializeField] private GameObject contentWindow;
    /// <summary>
    /// Exposed so the settings window can find and focus the first selectable of this tab.
    /// </summary>
    public Transform ContentWindow => contentWindow.transform;

    /// <summary>
    /// Each row object holds its label text and its dropdown, slider or toggle as children, and the
    /// object's name also forms its label's localization key.
    /// </summary>
    [Space]
    [SerializeField] private GameObject language;
    [SerializeField] private TextMeshProUGUI resetText;
    [SerializeField] private GameObject resolution;
    [SerializeField] private GameObject refreshRate;
    [SerializeField] private GameObject fullscreenMode;
    [SerializeField] private GameObject uiScale;
    [SerializeField] private GameObject screenshake;
    [SerializeField] private GameObject rumble;
    [SerializeField] private GameObject tutorial;
    [SerializeField] private GameObject buttonPrompts;

    /// <summary>
    /// A fixed list built by SetListOfResolutions, where dropdown value i selects resolutions[i].
    /// </summary>
    private List<Resolution> resolutions;

    /// <summary>
    /// Language names from the UI text table, in dropdown order, so dropdown value i means
    /// languages[i].
    /// </summary>
    private string[] languages;

    public delegate void ChangedLanguage();

    /// <summary>
    /// Static so SetLanguage can raise it without an instance. Each manager subscribes
    /// UpdateLanguage only while it is enabled.
    /// </summary>
    public static event ChangedLanguage OnChangedLanguage;

    /// <summary>
    /// Found lazily in the parents. ActivateRumble uses its tab group as the left navigation
    /// target.
    /// </summary>
    private SettingsWindowManager settingsWindow;

    //* Save system
    private GeneralSettingsData s_data = new GeneralSettingsData();
    /// <summary>
    /// Key for the JSON record that RecordSettingsData writes and ApplyData reads.
    /// </summary>
    private readonly string saveKey = "GENERAL_SETTINGS";

    /// <summary>
    /// The dropdowns are built before subscribing and before ApplyData, because ApplyData calls
    /// SetLanguage, which raises OnChangedLanguage. UpdateLanguage then relabels the language and
    /// screen mode options by index, so those lists must already exist. SetUI runs last so the
    /// controls show the values just applied.
    /// </summary>
    public void OnEnable()
    {
        // Marks the settings window as not set up, so its PerformedSetup reports false until the
        // matching call at the end.
        UIManager.Instance.PauseMenu.Settings.SettingsIsSetup(false);

        if (settingsWindow == null)
        {
            settingsWindow = GetComponentInParent<SettingsWindowManager>();
        }

        SettingsWindowManager.SetScroll(contentWindow.transform);

        SetLanguagesDropdown();
        SetResolutionDropdown();
        SetRefreshRateDropdown();
        SetFullscreenModeDropdown();

        OnChangedLanguage += UpdateLanguage;

        ApplyData();

        SetUI();

        UIManager.Instance.PauseMenu.Settings.SettingsIsSetup(true);
    }

    /// <summary>
    /// Saves the state the tab leaves behind each time it is hidden, then unsubscribes so a
    /// disabled tab no longer handles language changes.
    /// </summary>
    public void OnDisable()
    {
        RecordSettingsData();

        OnChangedLanguage -= UpdateLanguage;
    }

    //* Save system

    public void RecordSettingsData()
    {
        // Values are read from the live sources they control rather than from the widgets, except
        // language, which comes from the dropdown selection mapped through languages. This check
        // skips language when the dropdown list has not been built.
        if (languages != null && language != null)
        {
            s_data.language = languages[language.GetComponentInChildren<TMP_Dropdown>(true).value];
        }

        s_data.resolution = Screen.currentResolution.ToString().Replace(" ", "");
        s_data.fullscreen = Screen.fullScreen;

        s_data.showButtonPrompts = ButtonPrompt.ShowWorldPrompts;

        s_data.cameraZoom = CameraManager.CameraZoom;
        s_data.uiScale = FontScale;

        s_data.screenshake = ImpulseOverride.allowImpulses;
        s_data.rumble = Rumbler.allowRumble;
        s_data.showTutorial = TutorialManager.ShowTutorial;

        // Always set, so the next ApplyData uses this record's values instead of the defaults.
        s_data.modified = true;

        s_data.lastSaveSlotUsed = GameManager.Instance.currentSaveSlot;

        string jsonString = JsonUtility.ToJson(s_data);
        SettingsStorer.Save(saveKey, jsonString);
    }

    /// <summary>
    /// With nothing stored, only the language is set, from the system language, and every other
    /// setting keeps its current value. Otherwise each setting takes its stored value when modified
    /// is set and its default when it is not.
    /// </summary>
    public void ApplyData()
    {
        string saveData = SettingsStorer.Load(saveKey);
        if (string.IsNullOrEmpty(saveData))
        {
            SetLanguage(GetSystemLanguage());

            return;
        }

        s_data = JsonUtility.FromJson<GeneralSettingsData>(saveData);

        // A null parse result counts as unmodified, so the defaults below are chosen.
        bool modified = s_data != null && s_data.modified;

        //* Language settings
        if (modified)
        {
            SetLanguage(s_data.language);
        }
        else
        {
            SetLanguage(GetSystemLanguage());
        }

        //* Resolution Setting Data

        Screen.fullScreen = modified ? s_data.fullscreen : true;
        CameraManager.CameraZoom = modified ? s_data.cameraZoom : 0;

        // SetUIScale also resizes the registered texts, so a scale of 0 puts them back at their
        // base sizes.
        SetUIScale(modified ? s_data.uiScale : 0);

        ImpulseOverride.allowImpulses = modified ? s_data.screenshake : true;
        Rumbler.allowRumble = modified ? s_data.rumble : true;

        TutorialManager.ShowTutorial = modified ? s_data.showTutorial : true;

        ButtonPrompt.ShowWorldPrompts = modified ? s_data.showButtonPrompts : true;

        // Applied whether or not modified is set.
        GameManager.Instance.currentSaveSlot = s_data.lastSaveSlotUsed;
    }

    //* Set the initial language
    private string GetSystemLanguage()
    {
        // Maps the OS language to a language name. All three Chinese variants map to one name, and
        // any unlisted language yields "Default", which SetLanguage passes to the dialogue manager
        // as is.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.French:
                return "French";

            case SystemLanguage.German:
                return "German";

            case SystemLanguage.Spanish:
                return "Spanish";

            case SystemLanguage.Portuguese:
                return "Portuguese";

            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional:
                return "Chinese";

            case SystemLanguage.Japanese:
                return "Japanese";

            case SystemLanguage.Ukrainian:
                return "Ukrainian";

            default:
                return "Default";
        }
    }

    //* Set General UI

    private void SetUI()
    {
        // Copies the current static values into the widgets. The true argument lets
        // GetComponentInChildren find widgets on inactive children.
        SetTextLabel();

        uiScale.GetComponentInChildren<Slider>(true).value = FontScale;

        screenshake.GetComponentInChildren<Toggle>(true).isOn = ImpulseOverride.allowImpulses;
        rumble.GetComponentInChildren<Toggle>(true).isOn = Rumbler.allowRumble;
        tutorial.GetComponentInChildren<Toggle>(true).isOn = TutorialManager.ShowTutorial;
        buttonPrompts.GetComponentInChildren<Toggle>(true).isOn = ButtonPrompt.ShowWorldPrompts;
    }

    /// <summary>
    /// Relabels the existing dropdown entries in place instead of rebuilding them, so the selected
    /// indexes stay where they are. It expects each dropdown to already hold at least one option
    /// per language or screen mode name, as the Set...Dropdown methods build them. The captions are
    /// written directly because they hold their own copy of the chosen option's text.
    /// </summary>
    private void UpdateLanguage()
    {
        SetTextLabel();

        TMP_Dropdown dropdown = language.GetComponentInChildren<TMP_Dropdown>();

        for (int i = 0; i < languages.Length; i++)
        {
            dropdown.options[i].text = DialogueManager.instance.GetLocalizedText("Language_" + languages[i]);
        }

        // The caption follows the UI localization manager's current language, not the dropdown
        // value.
        dropdown.captionText.text = DialogueManager.GetLocalizedText("Language_" + UILocalizationManager.instance.currentLanguage); //Update current displayed caption

        // --- Change fullscreen mode languages ---

        TMP_Dropdown fullscreenModeDropdown = fullscreenMode.GetComponentInChildren<TMP_Dropdown>();

        string[] screenModeName = Enum.GetNames(typeof(FullScreenMode));
        for (int i = 0; i < screenModeName.Length; i++)
        {
            fullscreenModeDropdown.options[i].text = DialogueManager.GetLocalizedText("Settings_Label_Mode_" + screenModeName[i]);
        }

        //Update current displayed caption
        fullscreenModeDropdown.captionText.text = DialogueManager.GetLocalizedText("Settings_Label_Mode_" + screenModeName[fullscreenModeDropdown.value]);
    }

    /// <summary>
    /// Each label's key is "Settings_Label_" plus the row object's name with spaces turned into
    /// underscores. For example, an object named "UI Scale" looks up "Settings_Label_UI_Scale", so
    /// renaming a row object changes its lookup.
    /// </summary>
    private void SetTextLabel()
    {
        resetText.text = DialogueManager.GetLocalizedText("Settings_Label_Reset");

        language.GetComponentInChildren<TextMeshProUGUI>(true).text = DialogueManager.GetLocalizedText("Settings_Label_" + language.name.Replace(" ", "_"));
        resolution.GetComponentInChildren<TextMeshProUGUI>(true).text = DialogueManager.GetLocalizedText("Settings_Label_" + resolution.name.Replace(" ", "_"));
        refreshRate.GetComponentInChildren<TextMeshProUGUI>(true).text = DialogueManager.GetLocalizedText("Settings_Label_" + refreshRate.name.Replace(" ", "_"));
        fullscreenMode.GetComponentInChildren<TextMeshProUGUI>(true).text = DialogueManager.GetLocalizedText("Settings_Label_" + fullscreenMode.name.Replace(" ", "_"));

        uiScale.GetComponentInChildren<TextMeshProUGUI>(true).text = DialogueManager.GetLocalizedText("Settings_Label_" + uiScale.name.Replace(" ", "_"));
        screenshake.GetComponentInChildren<TextMeshProUGUI>(true).text = DialogueManager.GetLocalizedText("Settings_Label_" + screenshake.name.Replace(" ", "_"));
        rumble.GetComponentInChildren<TextMeshProUGUI>(true).text = DialogueManager.GetLocalizedText("Settings_Label_" + rumble.name.Replace(" ", "_"));
        tutorial.GetComponentInChildren<TextMeshProUGUI>(true).text = DialogueManager.GetLocalizedText("Settings_Label_" + tutorial.name.Replace(" ", "_"));
        buttonPrompts.GetComponentInChildren<TextMeshProUGUI>(true).text = DialogueManager.GetLocalizedText("Settings_Label_" + buttonPrompts.name.Replace(" ", "_"));
    }

    /// <summary>
    /// Rebuilds the options from the text table each time. The selected index is the current
    /// language's position, or 0 when the current language is not in the table.
    /// </summary>
    private void SetLanguagesDropdown()
    {
        languages = UILocalizationManager.instance.textTable.GetLanguageNames();

        TMP_Dropdown dropdown = language.GetComponentInChildren<TMP_Dropdown>();
        dropdown.ClearOptions();

        List<string> languageList = new List<string>();

        int index = 0;

        for (int i = 0; i < languages.Length; i++)
        {
            languageList.Add(DialogueManager.instance.GetLocalizedText("Language_" + languages[i]));

            if (UILocalizationManager.instance.currentLanguage == languages[i])
            {
                index = i;
            }
        }

        dropdown.AddOptions(languageList);
        dropdown.value = index;
        dropdown.RefreshShownValue();
    }

    /// <summary>
    /// Selects the last entry whose height is at or below Screen.height, which works because the
    /// list is ordered by height. With a height of 1080, indices 0 to 6 match and 1920x1080 is
    /// shown. With 900 it is 1600x900 at index 4, and below 720 it stays on index 0.
    /// </summary>
    private void SetResolutionDropdown()
    {
        SetListOfResolutions();

        TMP_Dropdown dropdown = resolution.GetComponentInChildren<TMP_Dropdown>();
        dropdown.ClearOptions();

        List<string> resolutionList = new List<string>();

        int index = 0;

        for (int i = 0; i < resolutions.Count; i++)
        {
            resolutionList.Add(resolutions[i].width + "x" + resolutions[i].height);

            if (Screen.height >= resolutions[i].height)
            {
                index = i;
            }
        }

        dropdown.AddOptions(resolutionList);
        dropdown.value = index;
        dropdown.RefreshShownValue();
    }

    /// <summary>
    /// Dropdown value i applies refreshRatesAllowed[i].
    /// </summary>
    readonly int[] refreshRatesAllowed = { 30, 59, 60, 120 };

    /// <summary>
    /// Picks the highest allowed rate not above the current one. A 144 Hz display selects 120 at
    /// index 3, 59 selects index 1, and anything under 30 stays at index 0.
    /// </summary>
    private void SetRefreshRateDropdown()
    {
        TMP_Dropdown dropdown = refreshRate.GetComponentInChildren<TMP_Dropdown>();
        dropdown.ClearOptions();

        List<string> refreshRateList = new List<string>();

        int index = 0;

        for (int i = 0; i < refreshRatesAllowed.Length; i++)
        {
            refreshRateList.Add(refreshRatesAllowed[i].ToString());

            if (Screen.currentResolution.refreshRate >= refreshRatesAllowed[i])
            {
                index = i;
            }
        }

        dropdown.AddOptions(refreshRateList);
        dropdown.value = index;
        dropdown.RefreshShownValue();
    }

    /// <summary>
    /// Lists the modes in Enum.GetNames order, which follows the enum's values, so
    /// ChangeFullscreenMode can cast the dropdown index straight back to a FullScreenMode. The
    /// current mode is matched by name.
    /// </summary>
    private void SetFullscreenModeDropdown()
    {
        TMP_Dropdown dropdown = fullscreenMode.GetComponentInChildren<TMP_Dropdown>();
        dropdown.ClearOptions();

        List<string> screenModeList = new List<string>();

        int index = 0;

        string[] screenModeName = Enum.GetNames(typeof(FullScreenMode));
        for (int i = 0; i < screenModeName.Length; i++)
        {
            screenModeList.Add(DialogueManager.GetLocalizedText("Settings_Label_Mode_" + screenModeName[i]));

            if (Screen.fullScreenMode.ToString() == screenModeName[i])
            {
                index = i;
            }
        }

        dropdown.AddOptions(screenModeList);
        dropdown.value = index;
        dropdown.RefreshShownValue();
    }

    /// <summary>
    /// Rebuilt on every enable. The entries are ordered by height, which the index search in
    /// SetResolutionDropdown depends on.
    /// </summary>
    private void SetListOfResolutions()
    {
        resolutions = new List<Resolution>();
        resolutions.Add(new Resolution { width = 1280, height = 720 });
        resolutions.Add(new Resolution { width = 1366, height = 768 });
        resolutions.Add(new Resolution { width = 1280, height = 800 });
        resolutions.Add(new Resolution { width = 1440, height = 900 });
        resolutions.Add(new Resolution { width = 1600, height = 900 });
        resolutions.Add(new Resolution { width = 1680, height = 1050 });
        resolutions.Add(new Resolution { width = 1920, height = 1080 });
        resolutions.Add(new Resolution { width = 1920, height = 1200 });
        resolutions.Add(new Resolution { width = 2560, height = 1440 });
        resolutions.Add(new Resolution { width = 3840, height = 2160 });
    }

    //Check for changes in the input scheme and hides rumble if using keyboard
    private void LateUpdate()
    {
        // Runs every frame, but each branch fires only when the rumble row's visibility disagrees
        // with the control scheme, so navigation is rebuilt only when the scheme switches.
        if (GameManager.Instance.InputHandler.currentControlScheme == "Keyboard" && rumble.activeInHierarchy)
        {
            ActivateRumble(false);
            return;
        }

        if (GameManager.Instance.InputHandler.currentControlScheme != "Keyboard" && !rumble.activeInHierarchy)
        {
            ActivateRumble(true);
        }
    }

    #region Passing values to the changes

    /// <summary>
    /// Restores the defaults for UI scale, language and the four toggles, and leaves resolution,
    /// screen mode, fullscreen and camera zoom as they are. The language is set before the dropdown
    /// is rebuilt so that the rebuild selects the new language.
    /// </summary>
    public void ResetSettings()
    {
        SetUIScale(0f);

        SetLanguage(GetSystemLanguage());

        SetLanguagesDropdown();

        ImpulseOverride.allowImpulses = true;
        Rumbler.allowRumble = true;
        TutorialManager.ShowTutorial = true;
        ButtonPrompt.ShowWorldPrompts = true;

        SetUI();
    }

    /// <summary>
    /// Static, so the scale outlives this component being disabled and is shared by every instance.
    /// RecordSettingsData saves it and SetUI shows it on the slider.
    /// </summary>
    private static float FontScale = 0;

    /// <summary>
    /// Rewires the screenshake row's explicit navigation so that moving down lands on the rumble
    /// row when it is shown and on the tutorial row when it is hidden. This keeps controller
    /// navigation off the inactive row.
    /// </summary>
    private void ActivateRumble(bool active)
    {
        var newNavigation = new UnityEngine.UI.Navigation
        {
            mode = UnityEngine.UI.Navigation.Mode.Explicit,
            selectOnDown = active ? rumble.GetComponent<Selectable>() : tutorial.GetComponent<Selectable>(),
            selectOnUp = uiScale.GetComponentInChildren<Selectable>(),
            selectOnLeft = settingsWindow.TabGroup.GetComponentInChildren<Selectable>(),
            selectOnRight = null,
        };

        screenshake.GetComponentInChildren<Selectable>().navigation = newNavigation;

        rumble.SetActive(active);
    }

    /// <summary>
    /// Dropdown value i maps to languages[i] as built by SetLanguagesDropdown.
    /// </summary>
    public void ChangeLanguage()
    {
        int value = language.GetComponentInChildren<TMP_Dropdown>().value;
        SetLanguage(languages[value]);
    }

    /// <summary>
    /// Static, so ApplyData, ResetSettings and other callers share one path. It relabels the
    /// general tab held by the pause menu's settings window, not necessarily this instance, then
    /// refreshes Quest Machine UIs and raises OnChangedLanguage.
    /// </summary>
    public static void SetLanguage(string language)
    {
        DialogueManager.SetLanguage(language);

        //UI Language
        UIManager.Instance.PauseMenu.Settings.generalSettings.SetTextLabel();

        QuestMachineMessages.RefreshUIs(GameManager.Instance);

        //* Call any other language related change
        OnChangedLanguage?.Invoke();
    }

    /// <summary>
    /// Skips the call when the chosen size already equals the current resolution, and otherwise
    /// keeps the current screen mode.
    /// </summary>
    public void ChangeResolution()
    {
        int value = resolution.GetComponentInChildren<TMP_Dropdown>().value;

        Resolution change = resolutions[value];

        if (change.width == Screen.currentResolution.width && change.height == Screen.currentResolution.height)
        {
            return;
        }

        Screen.SetResolution(change.width, change.height, Screen.fullScreenMode);
    }

    /// <summary>
    /// Reapplies the current window size and mode with the chosen rate.
    /// </summary>
    public void ChangeRefreshRate()
    {
        int value = refreshRate.GetComponentInChildren<TMP_Dropdown>().value;
        int change = refreshRatesAllowed[value];

        Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreenMode, change);
    }

    /// <summary>
    /// Depends on the dropdown order matching the FullScreenMode values, as
    /// SetFullscreenModeDropdown builds it.
    /// </summary>
    public void ChangeFullscreenMode()
    {
        int value = fullscreenMode.GetComponentInChildren<TMP_Dropdown>().value;
        FullScreenMode change = (FullScreenMode)value;

        Screen.SetResolution(Screen.width, Screen.height, change);
    }

    /// <summary>
    /// The zoom is stored before the camera check, so it is kept even when the active virtual
    /// camera has no CMManager; that case only writes a log.
    /// </summary>
    public void SetZoom(float zoom)
    {
        CameraManager.CameraZoom = zoom;

        if (CameraManager.Instance.CinemachineBrain.ActiveVirtualCamera.VirtualCameraGameObject.GetComponent<CMManager>() == null)
        {
            Debug.Log("No CM Manager on the camera");
            return;
        }
    }

    /// <summary>
    /// Adds the offset to each text's stored base size rather than its current size, so repeated
    /// calls do not stack. A base of 24 with scale 4 gives 28, and a later scale of 0 gives 24
    /// again. Auto-sized texts are skipped.
    /// </summary>
    public void SetUIScale(float scale)
    {
        FontScale = scale;

        foreach (KeyValuePair<TextMeshProUGUI, float> textElement in UIManager.TextElementsInUI)
        {
            if (!textElement.Key.enableAutoSizing)
            {
                textElement.Key.fontSize = textElement.Value + scale;
            }
        }
    }

    /// <summary>
    /// Each toggle handler writes the toggle's state straight to the flag it controls. Nothing is
    /// saved until RecordSettingsData runs.
    /// </summary>
    public void SetFullscreen(Toggle change)
    {
        Screen.fullScreen = change.isOn;
    }

    public void SetScreenshake(Toggle change)
    {
        ImpulseOverride.allowImpulses = change.isOn;
    }

    public void SetRumble(Toggle change)
    {
        Rumbler.allowRumble = change.isOn;
    }

    public void SetTutorial(Toggle change)
    {
        TutorialManager.ShowTutorial = change.isOn;
    }

    public void ShowButtonPrompts(Toggle change)
    {
        ButtonPrompt.ShowWorldPrompts = change.isOn;
    }

    #endregion
}
