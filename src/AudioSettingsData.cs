/*
 * Serializable audio settings holding a modified flag, a speaker setup value and bus volumes.
 */
using UnityEngine;

[System.Serializable]
public class AudioSettingsData
{
    public bool modified;
    public float speakerSetup;
    public float[] busVolumes;
}
