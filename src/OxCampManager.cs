/*
 * Drives the ox camp scene through three functions exposed to the dialogue system's Lua: FreeOx,
 * MakeCamp and EndCamp. When save data is applied, the ox is set to a tied idle loop. Freeing it
 * cycles its idle animations and queues a linked map pawn for deletion. MakeCamp fades the screen,
 * sets night, lights the fire and plays the camp cutscene. EndCamp fades, advances the day,
 * restores energy, hides the ox and hands control and the on-screen UI back to the player.
 */
using Cinemachine;
using Elendow.SpritedowAnimator;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

using Lua = PixelCrushers.DialogueSystem.Lua;

public class OxCampManager : WTIHSceneManager
{

    [SerializeField] NPCMovementController Ox;
    [SerializeField] Animator campfire;
    [SerializeField] PlayableDirector makeCampCutscene;
    [SerializeField] string linkedPawnKey;

    [Space]
    [SerializeField] AnimationClip tiedLoop;
    [Space]
    [SerializeField] AnimationClip sleepLoop;
    [SerializeField] AnimationClip transitionFromSleep;

    protected override void LoadSceneState()
    {
        base.LoadSceneState();

        // The ox starts tied, with no transition in, the tied idle loop, transitionFromSleep as
        // its exit, and rotation locked.
        Ox.SetNewTransitionIn(null);
        Ox.SetNewIdle(tiedLoop);
        Ox.SetNewTransitionOut(transitionFromSleep);
        Ox.CanRotate = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Registration happens on every enable, while removal happens only in OnDestroy.
        Lua.RegisterFunction("FreeOx", this, SymbolExtensions.GetMethodInfo(() => FreeOx()));
        Lua.RegisterFunction("MakeCamp", this, SymbolExtensions.GetMethodInfo(() => MakeCamp()));
        Lua.RegisterFunction("EndCamp", this, SymbolExtensions.GetMethodInfo(() => EndCamp()));
    }

    protected override void OnDestroy()
    {
        Lua.UnregisterFunction("FreeOx");
        Lua.UnregisterFunction("MakeCamp");
        Lua.UnregisterFunction("EndCamp");

        base.OnDestroy();
    }


    public void FreeOx()
    {
        StartCoroutine(FreeOxCoroutine());
    }

    public void MakeCamp()
    {
        Lua.Run("BlockPlayerAfterConversation(true)");
        StartCoroutine(MakeCampCoroutine());
    }

    public void EndCamp()
    {
        StartCoroutine(EndCampCoroutine());
    }

    private IEnumerator FreeOxCoroutine()
    {
        Ox.SetNewIdle(sleepLoop);

        // After 0.5 s the EndAction trigger fires. One frame later the idle returns to the ox's
        // default, and 0.2 s after that the linked pawn key is queued for deletion.
        yield return new WaitForSeconds(0.5f);
        Ox.Animator.SetTrigger("EndAction");
        yield return null;

        Ox.SetNewIdle(Ox.DefaultIdle);

        yield return new WaitForSeconds(0.2f);
        MapCacheManipulation.PawnsMarkedForDeletion.Add(linkedPawnKey);
    }

    private IEnumerator MakeCampCoroutine()
    {
        float fadingTime = 1.5f;

        // The coroutine waits the same 1.5 s passed to the fade, so time, music, fire and
        // animations change only after the fade duration has elapsed.
        CameraManager.Instance.FadeScreen(fadingTime);

        yield return new WaitForSeconds(fadingTime);

        TimeManager.Instance.SetTimeOfDay(22);
        MusicAndAmbiancePlayer.Instance.SwitchEventMusic("Emotional1");
        campfire.Play("Campfire_Lit");

        Ox.SetNewIdle(sleepLoop);
        PlayerController.Instance.Animator.Play("ROASTING MARSHMALLOWS");

        makeCampCutscene.Play();
    }

    private IEnumerator EndCampCoroutine()
    {
        float fadingTime = 1.5f;
        CameraManager.Instance.FadeScreen(fadingTime);
        yield return new WaitForSeconds(fadingTime);

        MusicAndAmbiancePlayer.Instance.SwitchEventMusic("NoEvent");
        campfire.Play("Campfire_Unlit");
        PlayerController.Instance.Animator.Play("IDLE");

        // The day counter advances and time jumps to 10, so a camp made at 22 ends on the next
        // day's morning.
        GameManager.Instance.IncreaseDaysCount();
        TimeManager.Instance.SetTimeOfDay(10);
        GameManager.Instance.PlayerStats.SetEnergyPercentage(1, true, false);

        Ox.SetNewIdle(Ox.DefaultIdle);
        // The ox's idle is reset to default before it is hidden, so it is back in that state if it
        // is shown again.
        Ox.gameObject.SetActive(false);

        // Waits to the end of the frame before starting a second 1.5 s fade; only after that does
        // the player get movement and the on-screen UI back.
        yield return new WaitForEndOfFrame();

        CameraManager.Instance.FadeScreen(fadingTime);

        yield return new WaitForSeconds(fadingTime);

        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);
        UIManager.Instance.ToggleOnScreenUI(true, false);
    }
}
