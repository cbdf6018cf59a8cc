/*
 * Keeps the speaker's portrait in lastImage before the standard panel shows the line. Text is
 * centred when there is no portrait and bottom-aligned when there is one.
 */
namespace PixelCrushers.DialogueSystem
{
    using UnityEngine;

    public class WTIHNarratorUIPanel : StandardUISubtitlePanel
    {
        public Sprite lastImage;
        public override void ShowSubtitle(Subtitle subtitle)
        {
            lastImage = subtitle.GetSpeakerPortrait();
            if (subtitle.GetSpeakerPortrait() == null)
            {
                subtitleText.textMeshProUGUI.alignment = TMPro.TextAlignmentOptions.Center;
            }
            else
            {
                subtitleText.textMeshProUGUI.alignment = TMPro.TextAlignmentOptions.Bottom;
            }
            base.ShowSubtitle(subtitle);
        }
    }
}
