using FMOD.Studio;
using FMODUnity;
using PixelCrushers.DialogueSystem.SequencerCommands;

public class SequencerCommandFMODStopAudioLoop : SequencerCommand
{
    public void Awake()
    {
        string audioForceStop = GetParameter(0);

        // Stops the loop started under parameter 0, and the command, only when it is non-empty;
        // otherwise the command stays running.
        if (!string.IsNullOrEmpty(audioForceStop))
        {
            if (SequencerCommandFMODStartAudioLoop.Loops.Remove(audioForceStop, out EventInstance loop))
            {
                loop.stop(STOP_MODE.ALLOWFADEOUT);
                loop.release();
            }
            Stop();
        }
    }
}
