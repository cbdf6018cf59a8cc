/*
 * Runs the final lair-destruction scene. Each press of the action button plays a hit animation,
 * and each GetHit drops the next rock fall and shakes the camera. PrepareForStart swaps in this
 * scene's animation clips and resets the hit counter, and StartMinigame opens input and starts a
 * repeating dragon footstep shake. After the last rock fall, EndMinigame does its own teardown and
 * plays the bad-ending cutscene three seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using FMODUnity;

/// <summary>
/// Class that manages the magic that destroy the Dragon's Lair, I mean - manages the final minigame that makes the Final Ending.
/// </summary>
public class LairDestructionMinigame : Minigame, IHittable
{
    [Space]
    [SerializeField] private GameObject buttonPrompt;

    [Space]
    [SerializeField] private AnimationClip transitionInAnimation;
    [SerializeField] private AnimationClip actionAnimation;
    [SerializeField] private AnimationClip transitionOutAnimation;

    [Header("Destruction Animation")]
    [SerializeField] private GameObject[] rockFalls;
    [SerializeField] float timeBetweenDragonShakes = 1.0f;
    [SerializeField] private CinemachineImpulseSource[] rockShakes;

    [Space]
    [SerializeField] private CinemachineImpulseSource dragonShake;

    [Space]
    [SerializeField] private PlayableDirector badEndingCutscene;

    /// <summary>
    /// canHit blocks presses while a hit animation is playing, and hitCounter counts rock falls so
    /// far.
    /// </summary>
    private bool canHit;
    private int hitCounter;

    private IHittable hittableImplementation;

    private Coroutine dragonCoroutine;

    public override void PrepareForStart()
    {
        SetPlayerPosition(PlayerController.Instance.transform, false);

        // The clips are overridden before base.PrepareForStart and the StartGenericMinigame
        // trigger, so the generic minigame states play this scene's animations.
        PlayerController.Instance.OverrideAnimator["Minigame_Transition_In"] = transitionInAnimation;
        PlayerController.Instance.OverrideAnimator["Minigame_Generic_Action"] = actionAnimation;
        PlayerController.Instance.OverrideAnimator["Minigame_Transition_Out"] = transitionOutAnimation;

        base.PrepareForStart();

        canHit = false;
        hitCounter = 0;
        buttonPrompt.SetActive(false);

        PlayerController.Instance.Animator.SetTrigger("StartGenericMinigame");
        PlayerController.Instance.lastTargetInteracted = gameObject; // Force last target interacted to be this minigame for a bit more consistency
    }

    private IEnumerator DragonShake()
    {
        // Runs until EndMinigame stops dragonCoroutine, producing one shake and footstep every
        // timeBetweenDragonShakes seconds.
        while (true)
        {
            ImpulseOverride.GenerateImpulse(dragonShake, 0.5f);
            RuntimeManager.PlayOneShot("event:/Footsteps/Dragon Footstep");
            yield return new WaitForSeconds(timeBetweenDragonShakes);
        }
    }

    public override void StartMinigame()
    {
        base.StartMinigame();

        canHit = true;
        buttonPrompt.SetActive(true);

        dragonCoroutine = StartCoroutine(DragonShake());
    }

    #region Minigame
    public override void PlayerAction()
    {
        if (!canHit)
        {
            return;
        }

        base.PlayerAction();
        StartCoroutine(AnimateHit());
    }

    private IEnumerator AnimateHit()
    {
        canHit = false;
        buttonPrompt.SetActive(false);

        float animationLenght = actionAnimation.length;
        PlayerController.Instance.Animator.SetTrigger("GenericMinigameAction");
        PlayOneShotSFX();

        // Input reopens one second after the action clip's length, but only if rock falls remain
        // by then.
        yield return new WaitForSeconds(animationLenght + 1.0f); // +1 to add a sec of viewing the animation

        // Once GetHit has dropped the last rock, input stays closed and the scheduled EndMinigame
        // takes over.
        if (hitCounter < rockFalls.Length)
        {
            canHit = true;
            buttonPrompt.SetActive(true);
        }
    }


    public override void EndMinigame()
    {
        if (dragonCoroutine != null)
        {
            StopCoroutine(dragonCoroutine);
        }

        // Does not call base.EndMinigame; it tears down itself, skipping the recap entry, the
        // interactable restore and the camera return, and fades the screen instead.
        inProgress = false;
        minigameUI.SetActive(false);

        PlayerController.Instance.MinigameController.CurrentMinigame = null;
        GameManager.Instance.InputHandler.SwitchCurrentActionMap("Player");

        CameraManager.Instance.FadeScreen(0.25f);
        CameraManager.CutsceneDelayedFade = true;

        MusicAndAmbiancePlayer.Instance.PlayMusic(false);

        // Invoked by method name, so renaming StartBadCutscene stops the cutscene from playing.
        Invoke("StartBadCutscene", 3.0f);
    }
    #endregion

    private void StartBadCutscene()
    {
        badEndingCutscene.Play();
        RuntimeManager.PlayOneShot("event:/Actions/Bad Ending/Bad Ending Movements");
        MusicAndAmbiancePlayer.Instance.SwitchLayer(0);
    }

    #region Hittable
    public void GetHit(Item hitBy = null, bool strongAttack = false)
    {
        // hitCounter picks the next rock fall and its paired shake, then advances.
        rockFalls[hitCounter].SetActive(true);
        ImpulseOverride.GenerateImpulse(rockShakes[hitCounter], 1.0f);
        hitCounter++;

        // After the last rock, EndMinigame is scheduled one second later, again by method name.
        if (hitCounter >= rockFalls.Length)
        {
            RuntimeManager.PlayOneShot("event:/Actions/Dragon Lair/Player Escape Final Rocks Falling");
            Invoke("EndMinigame", 1.0f);
        }
    }

    public bool CanBeHit()
    {
        // Always false, so callers checking this method never treat the lair as hittable.
        return false;
    }
    #endregion
}
