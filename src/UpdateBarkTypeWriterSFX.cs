using FMODUnity;
using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary>
/// Points the bark typewriter at this speaker's voice event whenever a bark line is shown.
/// </summary>
public class UpdateBarkTypeWriterSFX : MonoBehaviour
{
    private FMODBarkTypeWriterEffect barkTypeWriter;
    private DialogueActor actor;

    private void OnBarkLine(Subtitle subtitle)
    {
        if (barkTypeWriter == null)
            if (!FindBarkTypeWriterEffect())
                return;

        // Non-player names are upper-cased with spaces removed, e.g. "Old Man" gives
        // "event:/VoiceSFX/OLDMAN".
        string voiceEventPath = subtitle.speakerInfo.isPlayer ? "event:/VoiceSFX/PLAYER": "event:/VoiceSFX/" + subtitle.speakerInfo.Name.ToUpper().Replace(" ", "");

        barkTypeWriter.SFXToPlay = voiceEventPath;
        // The typewriter is shared bark UI, so the speaker and sound are rewritten on every line.
        barkTypeWriter.barker = gameObject;
    }

    /// <summary>
    /// Looks for the type writer component in the UI attached to this object, and returns true if one was found. Otherwise, returns false
    /// </summary>
    /// <returns>True if a type writer component was found</returns>
    private bool FindBarkTypeWriterEffect()
    {
        if (actor == null)
            actor = GetComponent<DialogueActor>();

		// Throws if there is no DialogueActor or its bark UI is unset.
		barkTypeWriter = actor.barkUISettings.barkUI.GetComponentInChildren<FMODBarkTypeWriterEffect>();

		return barkTypeWriter != null;
	}
}
