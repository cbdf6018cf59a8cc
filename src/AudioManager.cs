using UnityEngine;
using UnityEngine.EventSystems;
using FMODUnity;
using FMOD.Studio;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Class<c>AudioManager</c> controls all the elements related to audio, such as Background Music, FX Volume, Voice Volume and FX sound output
/// </summary>
[RequireComponent(typeof(CallSaveMethodsOnEvent))]
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Reassigned by ApplyData from the saved JSON, so RecordData always writes back the last
    /// loaded or recorded state.
    /// </summary>
    private AudioSettingsData a_data = new AudioSettingsData();
    private readonly string saveKey = "AUDIO_SETTINGS";

    [SerializeField] private GameObject contentWindow; //All the buttons, texts and the slider of this section

    [Space]
    [SerializeField] private GameObject soundOutput; //Sound Output settings
    [SerializeField] private GameObject[] busSliders; //Array of all bus sliders

    SettingsWindowManager settingsWindow;
    /// <summary>
    /// Method <c>OnEnable</c> is called when the script is enabled
    /// </summary>
    public void OnEnable()
    {
        // The setup flag stays false until sliders and dropdown are filled, and is set back to
        // true at the end of this method.
        UIManager.Instance.PauseMenu.Settings.SettingsIsSetup(false);

        if(settingsWindow is null )
        {
            settingsWindow = GetComponentInParent<SettingsWindowManager>();
        }

        SettingsWindowManager.SetScroll(contentWindow.transform);
        // Applied before the sliders are read so they show the saved volumes rather than the
        // current bus values.
        ApplyData();
        foreach (GameObject b in busSliders)
        {
            GetComponentInChildren<TextMeshProUGUI>().text = DialogueManager.GetLocalizedText(b.name + "_Slider");
            // SetSliderValue removes the slider's listeners first, so setting its value here does
            // not write back to the bus.
            SetSliderValue(b.GetComponentInChildren<Slider>());
        }

        SetSoundOutputDropdown();
        SetTextLabel();

        UIManager.Instance.PauseMenu.Settings.SettingsIsSetup(true);
    }

    private void OnDisable()
    {
        // Leaving the menu always saves, so changes persist without an explicit save button.
        RecordData();
    }


    public void RecordData()
    {
        // Marks the data as user-set; ApplyData ignores saved data whose flag is false.
        a_data.modified = true;

        RuntimeManager.StudioSystem.getParameterByName("SpeakerSetup", out float s);
        a_data.speakerSetup = s;

        // Volumes are stored by slider position, so reordering busSliders makes saved values land
        // on different buses.
        a_data.busVolumes = new float[busSliders.Length];
        for (int i = 0; i < busSliders.Length; i++)
        {
            string name = busSliders[i].transform.name;

            Bus b;
            // Any slider whose name contains "Master" maps to the root bus; all others must match
            // a bus under bus:/Stereo/ by exact name.
            if (name.Contains("Master"))
            {
                b = RuntimeManager.GetBus("bus:/");
            }
            else
            {
                b = RuntimeManager.GetBus("bus:/Stereo/" + name);
            }
            
            
            b.getVolume(out float value);

            a_data.busVolumes[i] = value;
        }

        string data = JsonUtility.ToJson(a_data);
        SettingsStorer.Save(saveKey, data);
    }
    public void ApplyData()
    {
        string data = SettingsStorer.Load(saveKey);

        // No saved settings means the FMOD defaults stay in place.
        if (string.IsNullOrEmpty(data)) return;

        a_data = JsonUtility.FromJson<AudioSettingsData>(data);
        if (!a_data.modified) return;

        RuntimeManager.StudioSystem.setParameterByName("SpeakerSetup", a_data.speakerSetup);
        for (int i = 0; i < busSliders.Length; i++)
        {
            string name = busSliders[i].transform.name;
            // Assumes the saved array has at least as many entries as busSliders; adding a slider
            // without new save data would index past its end.
            float value = a_data.busVolumes[i];

            Bus b;
            if (name.Contains("Master"))
            {
                b = RuntimeManager.GetBus("bus:/");
            }
            else
            {
                b = RuntimeManager.GetBus("bus:/Stereo/" + name);
            }

            b.setVolume(value);
        }
    }

    /// <summary>
    /// Method <c>SetSoundOutputDropdown</c> sets the value of the sound output dropdown
    /// </summary>
    private void SetSoundOutputDropdown()
    {
        // Order matters: option i corresponds to SpeakerSetup value i+1, so Mono is 1 and Stereo
        // is 2.
        string[] soundOutputArray = { "Mono", "Stereo" };

        TMP_Dropdown soundOutputDropDowns = soundOutput.GetComponentInChildren<TMP_Dropdown>();
        soundOutputDropDowns.ClearOptions();
        List<string> newOptions = new List<string>();
        int index = 0;

        float value;
        RuntimeManager.StudioSystem.getParameterByName("SpeakerSetup", out value);

        for (int i = 0; i < soundOutputArray.Length; i++)
        {
            newOptions.Add(DialogueManager.GetLocalizedText("Sound_Output_" + soundOutputArray[i]));
            // Parameter values are floats, so they are matched within 0.1 rather than with ==.
            // With value 2.0, i=1 matches and Stereo is selected; an unmatched value leaves Mono.
            if(Math.Abs(((i+1) - value)) < 0.1f)
            {
                index = i;
            }
        }

        soundOutputDropDowns.AddOptions(newOptions);
        soundOutputDropDowns.value = index;
        soundOutputDropDowns.RefreshShownValue();
    }

    /// <summary>
    /// Method <c>SetTextLabel</c> set the text of the FX Options label and FX sound output when loading the menu
    /// </summary>
    private void SetTextLabel()
    {
        //Get component and parse the text label using the dialogue system it's ID        
        soundOutput.GetComponentInChildren<TextMeshProUGUI>().text = DialogueManager.GetLocalizedText("Settings_Label_" + soundOutput.name.Replace(" ", "_"));

        foreach (GameObject b in busSliders)
        {
            //Get component and parse the text label using the dialogue system it's ID  
            b.GetComponentInChildren<TextMeshProUGUI>().text = DialogueManager.GetLocalizedText("Settings_Label_" + b.name.Replace(" ", "_"));
        }
    }


    /// <summary>
    /// Method <c>ChangeSoundOutput</c> sets the Studio Speaker Mode based on the value that's received, this value is stored in SpeakerSetup
    /// </summary>
    /// <param name="value">value that comes from the drowpdown</param>
    public void ChangeSoundOutput(int value)
    {
        // Converts the zero-based dropdown index to the one-based SpeakerSetup value, e.g. index 1
        // (Stereo) becomes 2.
        value++;
        RuntimeManager.StudioSystem.setParameterByName("SpeakerSetup", value);
    }

    /// <summary>
    /// Method <c>SetSliderValue</c> sets the slider value based on the fmod parameters
    /// </summary>
    /// <param name="slider">slider of the bus to set up</param>
    public void SetSliderValue(Slider slider)
    {
        // Cleared so that assigning the value below does not trigger ChangeBusValue, and so
        // repeated OnEnable calls don't stack listeners.
        slider.onValueChanged.RemoveAllListeners();
        // The bus is named after the slider's parent object, not the slider itself.
        string name = slider.transform.parent.name;

        Bus bus;
        if (name.Contains("Master"))
        {
            bus = RuntimeManager.GetBus("bus:/");
        }
        else
        {
            bus = RuntimeManager.GetBus("bus:/Stereo/" + name);
        }

        slider.maxValue = 10;
        slider.minValue = 0;
        // FMOD volume 0..1 is shown as whole steps 0..10, e.g. volume 0.7 shows as 7; values
        // between steps are rounded.
        slider.wholeNumbers = true;

        bus.getVolume(out float value);
        slider.value = value * 10;

        slider.onValueChanged.AddListener(ChangeBusValue);
    }

    public void ChangeBusValue(float value)
    {
        // The shared listener cannot tell which slider fired, so it uses the currently selected UI
        // object; changes made without a selected slider are ignored.
        if(EventSystem.current.currentSelectedGameObject == null )
        {
            return;
        }

        if(EventSystem.current.currentSelectedGameObject.GetComponent<Slider>() == null)
        {
            return;
        }

        string name = EventSystem.current.currentSelectedGameObject.transform.parent.name;

        Bus bus;
        if (name.Contains("Master"))
        {
            bus = RuntimeManager.GetBus("bus:/");
        }
        else
        {
            bus = RuntimeManager.GetBus("bus:/Stereo/" + name);
        }

        // Maps the slider step back to FMOD volume, e.g. 7 becomes 0.7.
        value = value / 10;

        bus.setVolume(value);
    }
}
