/*
 * Serializable general settings. The four toggles default to true, so a fresh record has them on,
 * while the other fields start at their type defaults.
 */
using System;
using UnityEngine;

[Serializable]
public class GeneralSettingsData
{
    public bool modified;
    public string language;
    public string resolution;
    public bool fullscreen;
    public float cameraZoom;
    public float uiScale;

    public int lastSaveSlotUsed;

    public bool screenshake = true;
    public bool rumble = true;
    public bool showTutorial = true;
    public bool showButtonPrompts = true;
}
