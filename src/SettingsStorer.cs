/*
 * Stores settings strings in PlayerPrefs by key and returns an empty string when none is stored.
 */
using UnityEngine;

public class SettingsStorer : MonoBehaviour
{
    public static void Save(string filename, string data)
    {
        PlayerPrefs.SetString(filename, data);
    }

    public static string Load(string filename)
    {
        return PlayerPrefs.GetString(filename, "");
    }
}
