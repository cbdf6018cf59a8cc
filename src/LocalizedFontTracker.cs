/*
 * Swaps a TextMeshPro text's font to match the dialogue system's current language. Chinese,
 * Japanese and Ukrainian map to fonts on GameManager, and any other language gets the original
 * font back. It reacts to the settings change event and also checks for a language change every
 * LateUpdate.
 */
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;

public class LocalizedFontTracker : MonoBehaviour
{
    private TextMeshProUGUI textComponent;
    private TMP_FontAsset defaultFont;
    private string lastLanguage;

    private void OnEnable()
    {
        UpdateFont();

        GeneralSettingsManager.OnChangedLanguage += UpdateFont;
    }

    private void OnDisable()
    {
        GeneralSettingsManager.OnChangedLanguage -= UpdateFont;
    }

    private void UpdateFont()
    {
        lastLanguage = Localization.Language;

        // The default font is captured on first use, before any swap, so it stays the font to
        // restore.
        if (textComponent == null)
        {
            textComponent = GetComponent<TextMeshProUGUI>();
            defaultFont = textComponent.font;
        }

        if (lastLanguage == "Chinese") textComponent.font = GameManager.Instance.ChineseFont;
        else if (lastLanguage == "Japanese") textComponent.font = GameManager.Instance.JapaneseFont;
        else if (lastLanguage == "Ukrainian") textComponent.font = GameManager.Instance.CyrillicFont;
        else textComponent.font = defaultFont;
    }

    private void LateUpdate()
    {
        if (Localization.Language != lastLanguage) UpdateFont();
    }

}
