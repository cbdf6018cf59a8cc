/*
 * Plays an FMOD event for as long as an animator state lasts, and follows the animated object's
 * position.
 */
using FMODUnity;
using UnityEngine;

public class StartStopFMODEvent : StateMachineBehaviour
{
    [SerializeField] private EventReference sfxPath;
    private FMOD.Studio.EventInstance sfxInstance;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // A new instance is created on each entry and attached to the animator's transform, so
        // positional sound moves with it.
        sfxInstance = RuntimeManager.CreateInstance(sfxPath);
        RuntimeManager.AttachInstanceToGameObject(sfxInstance, animator.transform);
        sfxInstance.start();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        StopSFX();
    }

    private void OnDestroy()
    {
        StopSFX();
    }

    private void StopSFX()
    {
        // Skips when no instance was created or its handle is no longer valid.
        if (!sfxInstance.isValid())
            return;

        // Stopping lets the event fade out, and release frees the instance once it has stopped.
        sfxInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        sfxInstance.release();
    }
}
