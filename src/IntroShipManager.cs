using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Drives the opening ship scene: wakes the player in bed, exposes Lua callbacks for the ladder and
/// Gilly, then plays the destruction sequence and loads the title screen.
/// </summary>
public class IntroShipManager : WTIHSceneManager
{
    [SerializeField] private NPCAgent gillyAgent;
    [SerializeField] private AIUsable bed;
    [SerializeField] private DraggableObject box;
    [SerializeField] private Ladder ladderToFix;
    [SerializeField] private SpriteRenderer chairToSulkOn;

    [Space]
    [SerializeField] private CinemachineVirtualCamera explosionCutsceneCamera;
    [SerializeField] private CinemachineVirtualCamera miniExplosionCamera;
    [SerializeField] private GameObject bigExplosionParent;
    [SerializeField] private Transform[] smallExplosionsAs;
    [SerializeField] private Transform[] smallExplosionsBs;

    [Space]
    [SerializeField] private GameObject test;

    protected override void OnEnable()
    {
        base.OnEnable();

        UIManager.Instance.ToggleOnScreenUI(true, false);

        //Register Lua to dialogue system, so that it can invoke the function
        Lua.RegisterFunction(nameof(FixLadder), this, SymbolExtensions.GetMethodInfo(() => InvokeFixLadder()));
        // Both names must match the Lua calls in dialogue; OnDestroy unregisters the same names.
        Lua.RegisterFunction(nameof(BreakGilly), this, SymbolExtensions.GetMethodInfo(() => InvokeBreakGilly()));
    }

    protected override void OnDestroy()
    {
        // Unregister Lua function when destroyed
        Lua.UnregisterFunction(nameof(FixLadder));
        Lua.UnregisterFunction(nameof(BreakGilly));

        // Functions are unregistered before base teardown so dialogue cannot call into a manager
        // being destroyed.
        base.OnDestroy();
    }

    protected override void LoadSceneState()
    {
        base.LoadSceneState();

        //Register the player as a met NPC
        string playerName = DialogueLua.GetActorField("PLAYER", "Display Name").asString;
        BlacksmithManager blacksmithKnowledge = GameManager.Instance.BlacksmithKnowledge;
        // NPCsMet is a semicolon-separated list, so the player's display name is appended with a
        // trailing ";" like other entries.
        blacksmithKnowledge.NPCsMet = blacksmithKnowledge.NPCsMet + playerName + ";";

        TimeManager.Instance.SetTimeOfDay(9f);

        //Place the player on the bed
        PlayerController.Instance.transform.position = new Vector3(bed.Position.transform.position.x, 1.85f, 0f);
        PlayerController.Instance.transform.rotation = Quaternion.identity;
        // The sleep animator flags are set a tenth of a second after the teleport, once the player
        // has settled at the bed position.
        Invoke(nameof(PutPlayerToSleep), 0.1f);

        gillyAgent.TalkToPlayer(2f);
    }

    private void PutPlayerToSleep()
    {
        PlayerController.Instance.Animator.SetBool("IsSleeping", true);
        PlayerController.Instance.Animator.SetTrigger("InstantSleep");
    }

    //Since Lua cannot access non static functions, we need an invoker that will call the coroutine
    public void InvokeFixLadder()
    {
        StartCoroutine(FixLadder());
    }
    
    //Since Lua cannot access non static functions, we need an invoker that will call the coroutine
    public void InvokeBreakGilly()
    {
        StartCoroutine(BreakGilly());
    }

    private IEnumerator FixLadder()
    {
        CameraManager.Instance.FadeBlack(true, 1.5f, false);

        // The box and Gilly are moved only while the screen is fully black, so the jump is hidden.
        yield return new WaitUntil(() => CameraManager.Instance.BlackScreen);
        
        box.transform.position = new Vector3(ladderToFix.BottomPos.x, box.transform.position.y, box.transform.position.z);
        box.GetComponentInChildren<Interactable>().gameObject.SetActive(false);
        DialogueLua.SetVariable("HelpedGilly", true);

        float boxBottom = box.GetComponentInChildren<ClimbingSpot>().BottomPos.y;

        // Gilly stands one unit right of the ladder foot at the height of the box's climbing spot;
        // disabling the agent keeps the AI from walking away.
        gillyAgent.transform.position = new Vector3(ladderToFix.BottomPos.x + 1, boxBottom, gillyAgent.transform.position.z);
        gillyAgent.enabled = false;
        
        CameraManager.Instance.FadeBlack(false, 1.5f, false);

        yield return new WaitForSeconds(0.75f);
        UIManager.Instance.ToggleOnScreenUI(true, false);
        
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.NORMAL);

    }
    
    private IEnumerator BreakGilly()
    {
        // Waits one frame before hiding Gilly's interactable, so the dialogue that called this is
        // not cut off mid-call.
        yield return null;
        
        gillyAgent.Interactable.gameObject.SetActive(false);
    }

    //Invoked by the timeline, which starts the intro ship's destruction cutscene
    public void Boom()
    {
        StartCoroutine(BigExplosion());
    }
    
    //Plays the sequence of cutscene cameras with explosions synchro'ed w/ camera shakes
    private IEnumerator BigExplosion()
    {
        // Input is shut off for the whole cutscene and is not restored here; the scene load at the
        // end takes over.
        GameManager.Instance.InputHandler.DeactivateInput();
        
        CameraManager.Instance.ToggleCinematicBars(true, 0.5f);
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);

        //Music should not play for this sequence since it has its own sound effects
        MusicAndAmbiancePlayer.Instance.PlayMusicAndAmbiance(false);
        
        RuntimeManager.PlayOneShot("event:/Actions/Intro Ship Destruction");
        yield return new WaitForSeconds(1f);
        
        CameraManager.Instance.LookAtCamera(explosionCutsceneCamera);

        yield return new WaitForSeconds(0.25f);

        PlayerController.Instance.Animator.Play("SCARED IDLE");
        
        //Add camera shake to cutscene cam
        var cutsceneShake = explosionCutsceneCamera.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        var miniExplosionShake = miniExplosionCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        cutsceneShake.m_NoiseProfile = miniExplosionShake.m_NoiseProfile;
        cutsceneShake.m_AmplitudeGain = miniExplosionShake.m_AmplitudeGain;
        cutsceneShake.m_FrequencyGain = miniExplosionShake.m_FrequencyGain;

        for (int i = 0; i < smallExplosionsAs.Length; i++)
        {
            var explosionA = smallExplosionsAs[i];
            
            explosionA.GetChild(0).GetComponent<MiniExplosion>().Trigger();
            
            // smallExplosionsBs may be shorter than smallExplosionsAs; spots past its end fire
            // only the A explosion.
            if (i < smallExplosionsBs.Length)
            {
                smallExplosionsBs[i].GetChild(0).GetComponent<MiniExplosion>().Trigger();
            }
            
            //Wait for explosion to finish - both A and B are identical per spot, so just check A
            yield return new WaitUntil(() => explosionA.GetChild(explosionA.childCount - 1).GetComponent<MiniExplosion>().Triggered);
        }
        
        //Remove main shake so that final explosion shakes
        explosionCutsceneCamera.DestroyCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        
        //This is to mask camera stuff
        var flashSequence = CameraManager.Instance.FlashScreen(Color.white, 0.8f, 0.1f);
        yield return flashSequence.WaitForCompletion();
        
        yield return new WaitForSeconds(0.5f);
        
        //SLOW MO
        Time.timeScale = 0.3f;
        
        //Final explosion
        bigExplosionParent.SetActive(true);

        yield return new WaitForSeconds(0.25f);

        // Tinting the fade image white with zero alpha turns the following fade-to-black into a
        // fade to white.
        CameraManager.Instance.BlackImage.color = new Color(1, 1, 1, 0);
        CameraManager.Instance.FadeBlack(true, 0.65f, false);

        //Revert time
        yield return new WaitUntil(() => CameraManager.Instance.BlackScreen);
        yield return new WaitForSeconds(0.5f);
        // Time scale goes back to 1 before the scene load so the next scene does not start in slow
        // motion.
        Time.timeScale = 1f;
        yield return new WaitForSeconds(0.5f);

        GameManager.Instance.PlayerStats.SetEnergyPercentage(1f, false, false);
        // BlockAnimation is set before SceneHandler.Load so the loading screen skips its animation
        // for this transition.
        LoadingScreenAnimation.BlockAnimation = true;
        
        SceneHandler.Load(SceneHandler.Scene.Intro_TitleScreen.ToString());

        UIManager.Instance.ToggleOnScreenUI(false, false);
    }
}
