/*
 * Plays one FMOD one-shot attached to the animated object, on state enter or on state exit as
 * onEnter selects; an unassigned event plays nothing.
 */
using FMODUnity;
using UnityEngine;

/// <summary>
/// Plays an FMOD one shot sound for the animator animation state.
/// </summary>
public class PlayOneShotSFX : StateMachineBehaviour
{
    [SerializeField] private bool onEnter;
    [SerializeField] private EventReference eventToPlay;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!onEnter)
            return;

        PlayAudioEvent(animator.gameObject);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        // Skipped when onEnter is true, so one pass through the state plays the sound once rather
        // than twice.
        if (onEnter)
            return;

        PlayAudioEvent(animator.gameObject);
    }

    private void PlayAudioEvent(GameObject t)
    {
        if (eventToPlay.IsNull)
            return;

        RuntimeManager.PlayOneShotAttached(eventToPlay, t);
    }
}
