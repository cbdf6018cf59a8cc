using FMOD.Studio;
using FMODUnity;
using PixelCrushers.DialogueSystem.SequencerCommands;

public class SequencerCommandFMODStartAudioLoop : SequencerCommand
{
    public void Awake()
    {
        string fmodPath = GetParameter(0);
        string audioForceStop = GetParameter(1);

        // Both parameters are required; if either is empty, nothing plays and Stop is never
        // called.
        if (!string.IsNullOrEmpty(fmodPath) && !string.IsNullOrEmpty(audioForceStop))
        {
            EventInstance firstInstance = RuntimeManager.CreateInstance(fmodPath);
            firstInstance.start();
            // Releasing right after start lets FMOD free the instance once it finishes, and no
            // handle is kept to stop it later.
            firstInstance.release();

            Stop();
        }
    }

    public void Update()
    {

    }

    public void OnDestroy()
    {

    }
}
