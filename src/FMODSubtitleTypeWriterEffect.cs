/*
 * Voices conversation subtitles with an FMOD event picked by name: the player uses
 * "event:/VoiceSFX/PLAYER", and other speakers use their actor name in upper case. When no such
 * event exists, SFXToPlay is cleared, and Stop reads that as a sign that there is no instance to
 * stop.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using PixelCrushers.DialogueSystem;

public class FMODSubtitleTypeWriterEffect : TextMeshProTypewriterEffect
{
    private string SFXToPlay;
    private FMOD.Studio.EventInstance SFXPlaying;

    public override void StartTyping(string text, int fromIndex = 0)
    {
        Subtitle subtitle = DialogueManager.currentConversationState.subtitle;

        SFXToPlay = subtitle.speakerInfo.isPlayer ? "event:/VoiceSFX/PLAYER" : "event:/VoiceSFX/" + subtitle.speakerInfo.Name.ToUpper();
        FMOD.Studio.EventDescription desc;

        // Checking the event first lets actors without a voice event fall back to silent typing.
        if(RuntimeManager.StudioSystem.getEvent(SFXToPlay, out desc) == FMOD.RESULT.OK)
        {
            SFXPlaying = RuntimeManager.CreateInstance(SFXToPlay);
            // The player's lines attach the sound to the player's own transform, but other
            // speakers attach it to the listener's transform.
            RuntimeManager.AttachInstanceToGameObject(SFXPlaying, 
                    subtitle.speakerInfo.isPlayer ? subtitle.speakerInfo.transform : subtitle.listenerInfo.transform);
            SFXPlaying.start();
        }
        else SFXToPlay = "";

        base.StartTyping(text, fromIndex);
    }

    public override void Stop()
    {
        base.Stop();
        if(SFXToPlay == "") return;

        SFXPlaying.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        SFXPlaying.release();
    }
}
