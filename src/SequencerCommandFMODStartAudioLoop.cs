using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using PixelCrushers.DialogueSystem.SequencerCommands;

public class SequencerCommandFMODStartAudioLoop : SequencerCommand
{
    // The loops playing, by the name that FMODStopAudioLoop is given to stop them.
    internal static readonly Dictionary<string, EventInstance> Loops = new Dictionary<string, EventInstance>();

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
            // The handle is kept so that FMODStopAudioLoop can stop and release the loop.
            Loops[audioForceStop] = firstInstance;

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
