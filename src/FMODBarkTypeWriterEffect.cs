/*
 * Extends the dialogue typewriter so that a bark plays the FMOD event named in SFXToPlay, attached
 * to barker, while its text types out. Stop fades that sound out and releases it.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using PixelCrushers.DialogueSystem;

public class FMODBarkTypeWriterEffect : TextMeshProTypewriterEffect
{
    public string SFXToPlay;
    public GameObject barker;

    private FMOD.Studio.EventInstance SFXPlaying;

    public override void StartTyping(string text, int fromIndex = 0)
    {
        if(!string.IsNullOrEmpty(SFXToPlay)) 
        {
            SFXPlaying = RuntimeManager.CreateInstance(SFXToPlay);
            // barker must be set whenever SFXToPlay is non-empty.
            RuntimeManager.AttachInstanceToGameObject(SFXPlaying, barker.transform);
            SFXPlaying.start();
        }

        base.StartTyping(text, fromIndex);
    }

    public override void Stop()
    {
        SFXPlaying.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        SFXPlaying.release();
        base.Stop();
    }
}
