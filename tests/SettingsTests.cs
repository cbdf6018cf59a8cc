// Jobs 8–11, settings: the window and its tabs, general settings, audio volumes and speaker mode, control rebinding. Each setting
// is changed through its control, recorded in PlayerPrefs, and applied again by a fresh start on the same data folder.
using System.Linq;
using System.Reflection;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : GameFixture
{
    /// <summary>
    /// Set by Open (or the first test) from Boot's result; tests that go through OpenInGame never
    /// assign it, so there it stays null.
    /// </summary>
    SceneObjects scene;
    static SettingsWindowManager Window => UIManager.Instance.PauseMenu.Settings;
    /// <summary>
    /// Rows live under the window's "Pages/&lt;page&gt;/Scroll View/Content/&lt;row&gt;"; a wrong
    /// page or row name makes Transform.Find return null, and reading gameObject then throws.
    /// </summary>
    static GameObject Row(string page, string row) => Window.transform.Find("Pages/" + page + "/Scroll View/Content/" + row).gameObject;
    /// <summary>
    /// Takes the first T on the row or its descendants, so a TextMeshProUGUI lookup yields
    /// whichever text comes first, which the Language and Music checks treat as the row's label.
    /// </summary>
    static T Control<T>(string page, string row) where T : Component => Row(page, row).GetComponentInChildren<T>();
    /// <summary>
    /// Switches pages the way a player does, by clicking the tab object under "Tabs/&lt;name&gt;".
    /// </summary>
    static void Tab(string name) => StandIn.Click(Window.transform.Find("Tabs/" + name).gameObject);

    // Boots, waits out the splash and opens the settings with the menu's button.
    void Open()
    {
        scene = Boot();
        // The settings button does nothing until the splash has played (the first test checks
        // this), so the click waits for the flag, with 900 as RunUntil's limit.
        Assert.True(StandIn.RunUntil(() => StartMenuManager.PlayedSplashScreen, 900));
        StandIn.Click(scene.settingsButton.gameObject);
        // Half a second lets the window finish opening before a test reads its rows.
        StandIn.RunSeconds(0.5f);
    }

    static void Close(string key = "escape")
    {
        // The key is a parameter because, after Pause is rebound to P, only P closes the window
        // and Escape no longer does.
        StandIn.Tap("<Keyboard>/" + key);
        StandIn.RunSeconds(0.5f);
    }

    // A new process on the same data folder: a fresh engine and the statics a process starts with.
    static void Restart()
    {
        // Reset gives a fresh engine, but static fields live on in the test process; each one
        // below is put back to its start value so a check after Boot proves the setting was loaded
        // from PlayerPrefs rather than left over.
        StandIn.Reset();
        StartMenuManager.PlayedSplashScreen = false;
        CameraManager.CameraZoom = 1;
        ImpulseOverride.allowImpulses = Rumbler.allowRumble = TutorialManager.ShowTutorial = ButtonPrompt.ShowWorldPrompts = true;
        // FontScale is private, so reflection sets it back to zero.
        typeof(GeneralSettingsManager).GetField("FontScale", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
    }

    [Fact]
    public void SettingsWindowOpensFromTheMenuWithItsTabsAndCloses()
    {
        // Boots directly instead of calling Open, because the first click has to land while the
        // splash is still playing.
        scene = Boot();
        // Ignored while the splash plays.
        StandIn.Click(scene.settingsButton.gameObject);
        StandIn.Frame();
        Assert.False(Window.gameObject.activeSelf);

        Assert.True(StandIn.RunUntil(() => StartMenuManager.PlayedSplashScreen, 900));
        StandIn.Click(scene.settingsButton.gameObject);
        StandIn.RunSeconds(0.5f);
        var pages = Window.TabGroup.WindowsParent;
        // The pages in child order are General, Audio and Controls, as the Controls (third) and
        // Audio (second) checks below confirm; only General shows on opening.
        Assert.Equal(new[] { true, false, false }, pages.Cast<Transform>().Select(p => p.gameObject.activeSelf));
        Assert.Equal("General", Window.TabGroup.SelectedTab.GetComponentInChildren<TextMeshProUGUI>().text);
        // Opening selects the Language dropdown, so keyboard or controller navigation starts on
        // the first row.
        Assert.Same(Row("General", "Language").GetComponentInChildren<TMP_Dropdown>().gameObject, EventSystem.current.currentSelectedGameObject);
        StandIn.Frame();
        // After one more frame the start menu's canvas group is no longer interactable while the
        // window covers it.
        Assert.False(scene.startGameButton.GetComponentInParent<CanvasGroup>().interactable);

        Tab("Controls");
        Assert.Equal(new[] { false, false, true }, pages.Cast<Transform>().Select(p => p.gameObject.activeSelf));
        Assert.Equal("Interact", Row("Controls", "MainInteract").GetComponentInChildren<TextMeshProUGUI>().text);
        Tab("Audio");
        Assert.Equal(new[] { false, true, false }, pages.Cast<Transform>().Select(p => p.gameObject.activeSelf));
        Assert.Equal("Music", Control<TextMeshProUGUI>("Audio", "Music").text);

        Close();
        Assert.False(Window.gameObject.activeSelf);
        // Closing hands selection back to the settings button and makes the menu interactable
        // again.
        Assert.Same(scene.settingsButton.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.True(scene.startGameButton.GetComponentInParent<CanvasGroup>().interactable);
        // Opened again, it starts on its first tab.
        StandIn.Click(scene.settingsButton.gameObject);
        StandIn.RunSeconds(0.5f);
        // On reopening, the selected tab is checked by object name, and it is the first tab again,
        // not Audio where it was closed.
        Assert.Equal("General", Window.TabGroup.SelectedTab.name);
        Assert.Empty(StandIn.Exceptions);
    }

    // Boots into the village (its player and main virtual camera) and opens the settings from the pause menu.
    PauseMenuManager OpenInGame()
    {
        // Only a bare player with input and a main virtual camera are added to the village, not
        // the full Scenes.Player.
        Boot();
        StandIn.Frame(3);
        SceneHandler.Load("PlayerVillage");
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == "PlayerVillage"));
        var player = SceneBuilder.Root("Player");
        SceneBuilder.Input(player);
        player.SetActive(true);
        Scenes.MainCamera();
        StandIn.Frame(3);
        var pause = UIManager.Instance.PauseMenu;
        pause.OpenUI();
        StandIn.RunSeconds(0.5f);

        StandIn.Click(pause.transform.Find("Buttons/Settings").gameObject);
        // Waits until the settings window has done its setup and the pause menu has hidden, as the
        // window replaces it.
        Assert.True(StandIn.RunUntil(() => Window.PerformedSetup() && !pause.gameObject.activeSelf));
        return pause;
    }

    [Fact]
    public void SettingsOpenedFromThePauseMenuGoBackToIt()
    {
        var pause = OpenInGame();
        // The pause menu's time scale of zero stays in force while the settings are open.
        Assert.Equal(0, Time.timeScale);
        // What Pause or Cancel does to the current window.
        UIManager.Instance.CurrentWindow.CloseUI();
        StandIn.RunSeconds(0.5f);
        Assert.False(Window.gameObject.activeSelf);
        Assert.True(pause.gameObject.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void GeneralSettingsAreRecordedAppliedAtAFreshStartAndReset()
    {
        Open();
        // Assigning a dropdown's value fires its change listener with no click; index 1 switches
        // the texts to French at once.
        Control<TMP_Dropdown>("General", "Language").value = 1;
        Assert.Equal("Langue", Control<TextMeshProUGUI>("General", "Language").text);
        Assert.Equal("Nouvelle partie", scene.startGameButton.MainText.text);
        // Index 4 is recorded as "1600x900@60Hz" and Windowed as fullscreen false, as the saved
        // data below shows.
        Control<TMP_Dropdown>("General", "Resolution").value = 4;
        Control<TMP_Dropdown>("General", "Fullscreen Mode").value = (int)FullScreenMode.Windowed;
        Control<Slider>("General", "UI Scale").value = 4;
        // Each toggle starts on (Restart's defaults), so one click turns it off.
        foreach (var row in new[] { "Screenshake", "Tutorial", "Button Prompts" })
            StandIn.Click(Row("General", row));
        // Rumble is offered only to a controller.
        Assert.False(Row("General", "Rumble").activeSelf);
        // Moving a gamepad stick makes a controller the current device, which reveals the Rumble
        // row; two frames let it appear.
        StandIn.Move("<Gamepad>/rightStick", Vector2.right);
        StandIn.Frame(2);
        StandIn.Click(Row("General", "Rumble"));
        Close();

        var saved = JsonUtility.FromJson<GeneralSettingsData>(PlayerPrefs.GetString("GENERAL_SETTINGS"));
        Assert.Equal(("French", "1600x900@60Hz", false, 4f), (saved.language, saved.resolution, saved.fullscreen, saved.uiScale));
        Assert.False(saved.screenshake || saved.rumble || saved.showTutorial || saved.showButtonPrompts);

        Restart();
        scene = Boot();
        StandIn.Frame();
        Assert.Equal("French", Localization.Language);
        Assert.Equal("Nouvelle partie", scene.startGameButton.MainText.text);
        Assert.Equal((1600, 900, false), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.False(ImpulseOverride.allowImpulses || Rumbler.allowRumble || TutorialManager.ShowTutorial || ButtonPrompt.ShowWorldPrompts);
        // TextElementsInUI maps each text to its base size; a UI scale of 4 shows as base size
        // plus 4.
        Assert.All(UIManager.TextElementsInUI, t => Assert.Equal(t.Value + 4, t.Key.fontSize));

        Assert.True(StandIn.RunUntil(() => StartMenuManager.PlayedSplashScreen, 900));
        StandIn.Click(scene.settingsButton.gameObject);
        StandIn.RunSeconds(0.5f);
        Assert.Equal(4, Control<Slider>("General", "UI Scale").value);
        Assert.False(Control<Toggle>("General", "Tutorial").isOn);
        // Reset applies the defaults at once, without closing: English labels, toggles on, base
        // font sizes; the resolution stays at 1600 wide.
        StandIn.Click(Row("General", "Reset"));
        Assert.Equal("Language", Control<TextMeshProUGUI>("General", "Language").text);
        Assert.True(ImpulseOverride.allowImpulses && Rumbler.allowRumble && TutorialManager.ShowTutorial && ButtonPrompt.ShowWorldPrompts);
        Assert.True(Control<Toggle>("General", "Screenshake").isOn);
        Assert.All(UIManager.TextElementsInUI, t => Assert.Equal(t.Value, t.Key.fontSize));
        Assert.Equal(1600, Screen.width);
        Close();
        saved = JsonUtility.FromJson<GeneralSettingsData>(PlayerPrefs.GetString("GENERAL_SETTINGS"));
        // The defaults are recorded on close as language "Default", UI scale 0 and tutorial shown.
        Assert.Equal(("Default", 0f, true), (saved.language, saved.uiScale, saved.showTutorial));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void CameraZoomSetInGameIsRecordedAndAppliedAtAFreshStart()
    {
        OpenInGame();
        // The zoom slider sets CameraManager.CameraZoom as soon as its value changes; the recorded
        // value is read after the window closes.
        Control<Slider>("General", "Zoom").value = 0.5f;
        Assert.Equal(0.5f, CameraManager.CameraZoom);
        UIManager.Instance.CurrentWindow.CloseUI();
        StandIn.RunSeconds(0.5f);
        Assert.Equal(0.5f, JsonUtility.FromJson<GeneralSettingsData>(PlayerPrefs.GetString("GENERAL_SETTINGS")).cameraZoom);

        Restart();
        Boot();
        StandIn.Frame();
        Assert.Equal(0.5f, CameraManager.CameraZoom);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// Reads an FMOD Studio bus's current volume through its out parameter.
    /// </summary>
    static float Volume(string bus)
    {
        RuntimeManager.GetBus(bus).getVolume(out float v);
        return v;
    }

    [Fact]
    public void AudioVolumesAndSpeakerModeAreRecordedAndAppliedAtAFreshStart()
    {
        Open();
        Tab("Audio");
        var music = Control<Slider>("Audio", "Music");
        // The sliders count in tenths: 10 means volume 1, and 7 below gives 0.7.
        Assert.Equal(10, music.value);
        // The sliders' shared listener changes the selected slider's bus: with the tab selected, nothing changes.
        music.value = 2;
        Assert.Equal(1, Volume("bus:/Stereo/Music"));
        // Clicking selects the Music slider, so the value 3 now sets its bus to 0.3.
        StandIn.Click(music.gameObject);
        music.value = 3;
        var master = Control<Slider>("Audio", "Master");
        StandIn.Click(master.gameObject);
        master.value = 7;
        Assert.Equal((0.7f, 0.3f), (Volume("bus:/"), Volume("bus:/Stereo/Music")));
        // Index 1 is recorded as speakerSetup 2 and shown as "Stereo" after the restart.
        Control<TMP_Dropdown>("Audio", "Sound Output").value = 1;
        Close();
        var saved = JsonUtility.FromJson<AudioSettingsData>(PlayerPrefs.GetString("AUDIO_SETTINGS"));
        // Bus volumes are recorded in the order master, music, SFX.
        Assert.Equal(new[] { 0.7f, 0.3f, 1f }, saved.busVolumes);
        Assert.Equal(2, saved.speakerSetup);

        Restart();
        Open();
        Assert.Equal((0.7f, 0.3f, 1f), (Volume("bus:/"), Volume("bus:/Stereo/Music"), Volume("bus:/Stereo/SFX")));
        // The speaker mode is applied as the FMOD global parameter "SpeakerSetup".
        RuntimeManager.StudioSystem.getParameterByName("SpeakerSetup", out float speakers);
        Assert.Equal(2, speakers);
        Tab("Audio");
        Assert.Equal(3, Control<Slider>("Audio", "Music").value);
        Assert.Equal("Stereo", Control<TMP_Dropdown>("Audio", "Sound Output").captionText.text);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AReboundActionFiresOnItsNewKeyAfterAFreshStartUntilReset()
    {
        Open();
        Tab("Controls");
        var row = Row("Controls", "Pause");
        StandIn.Click(row);
        // Clicking a row starts listening for a key: the row shows its waiting marker and player
        // input is turned off so that key triggers no action.
        Assert.True(row.transform.Find("Waiting For Input").gameObject.activeSelf);
        Assert.False(scene.playerInput.inputIsActive);
        StandIn.Tap("<Keyboard>/p");
        StandIn.RunSeconds(0.5f);
        Assert.True(scene.playerInput.inputIsActive);
        // The row's prompt sprite is named after the device and key of the new binding.
        Assert.Equal("Keyboard_p", row.GetComponentInChildren<ButtonPrompt>().GetComponent<Image>().sprite.name);
        Close("escape");
        Assert.True(Window.gameObject.activeSelf);
        Close("p");
        Assert.False(Window.gameObject.activeSelf);
        // The override record pairs the action's id and binding index with the new path.
        Assert.Equal("7535b326-7a45-4948-9085-a49878c7a50a:0;<Keyboard>/p", PlayerPrefs.GetString("CONTROLS_OVERRIDE"));

        Restart();
        Open();
        // After the restart the override is loaded from PlayerPrefs again, so Escape still does
        // not close the window.
        Close("escape");
        Assert.True(Window.gameObject.activeSelf);
        Tab("Controls");
        // Reset drops every override, so P stops closing the window, Escape closes it again, and
        // the stored record becomes empty.
        StandIn.Click(Row("Controls", "Reset"));
        Close("p");
        Assert.True(Window.gameObject.activeSelf);
        Close("escape");
        Assert.False(Window.gameObject.activeSelf);
        Assert.Equal("", PlayerPrefs.GetString("CONTROLS_OVERRIDE"));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void RebindingRefusesArrowKeysAndSwapsAKeyInUse()
    {
        Open();
        Tab("Controls");
        var actions = scene.playerInput.actions;
        StandIn.Click(Row("Controls", "Jump"));
        // An arrow key is refused: Jump keeps space, and player input is turned back on after the
        // refused press.
        StandIn.Tap("<Keyboard>/upArrow");
        StandIn.RunSeconds(0.5f);
        Assert.Equal("<Keyboard>/space", actions.FindAction("Jump").bindings[0].effectivePath);
        Assert.True(scene.playerInput.inputIsActive);
        // Left shift stands for either shift, Run's key: Run takes Main Interact's old key.
        StandIn.Click(Row("Controls", "MainInteract"));
        StandIn.Tap("<Keyboard>/leftShift");
        StandIn.RunSeconds(0.5f);
        Assert.Equal("<Keyboard>/shift", actions.FindAction("MainInteract").bindings[0].effectivePath);
        Assert.Equal("<Keyboard>/e", actions.FindAction("Run").bindings[0].effectivePath);
        Assert.Empty(StandIn.Exceptions);
    }
}
