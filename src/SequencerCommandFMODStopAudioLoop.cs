using FMOD.Studio;
using FMODUnity;
using PixelCrushers.DialogueSystem.SequencerCommands;

public class SequencerCommandFMODStopAudioLoop : SequencerCommand
{
    public void Awake()
    {
        string audioForceStop = GetParameter(0);

        // Stops the command only when parameter 0 is non-empty; otherwise it stays running.
        if (!string.IsNullOrEmpty(audioForceStop))
        {
            Stop();
        }
    }
}
