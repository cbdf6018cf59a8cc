using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Plays FMOD looping sounds during animation states, starting on enter and stops at exit.
/// Should be used with left foot steps sounds such as the ones in animals and character movement.
/// </summary>
public class PlayLoopSFXDuringAnimation : StateMachineBehaviour
{
    [SerializeField] private EventReference LoopEventSFX;

    /// <summary>
    /// One instance per behaviour, and each enter replaces it.
    /// </summary>
    private EventInstance loopSFXPlaying;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        PlayLoopingSFX(animator.transform);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        StopLoopingSFX();
    }
    
    protected virtual void PlayLoopingSFX(Transform t)
    {
        if (LoopEventSFX.IsNull)
            return;

        StopLoopingSFX();
        loopSFXPlaying = RuntimeManager.CreateInstance(LoopEventSFX);
        RuntimeManager.AttachInstanceToGameObject(loopSFXPlaying, t, false);
        loopSFXPlaying.start();
    }

    protected virtual void StopLoopingSFX()
    {
        // An instance that was never created makes exit a no-op.
        if (!loopSFXPlaying.isValid())
            return;

        // Lets the event fade out. The release then frees it once it has stopped.
        loopSFXPlaying.stop(STOP_MODE.ALLOWFADEOUT);
        loopSFXPlaying.release();
    }
}
