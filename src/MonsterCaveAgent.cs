/*
 * Cave monster AI built on AIAgent. By default it prowls its current CaveHole area. It moves
 * through a hole when a sound was last heard closest to a different hole, or when a return to the
 * initial area is flagged. It chases the player once TalkToPlayer has switched its state. The
 * public flags WentThroughHole, ReturnToInitialArea and AttackedPlayer are polled by the
 * transitions, and the Prowl, UseHole and Chase states are given this agent. A breathing loop
 * sound starts on enable and fades out on disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Random = UnityEngine.Random;

public class MonsterCaveAgent : AIAgent
{
    public CaveHole InitialArea;
    public CaveHole CurrentArea;
    public MonsterCaveRoomManager CaveRoom;

    public float TimeBeforeReturn;
    public float TimeToWaitAtProwl;
    
    [Header("SFX")]
    public EventReference RoarSFX;
    public EventReference GoingInHoleSFX;
    public EventReference GoingOutOfHoleSFX;
    public EventReference AttackSFX;

    [SerializeField] EventReference breathingSFX;
    [SerializeField] EventReference onDetectedSFX;
    private EventInstance breathingSFXInstance;
    
    
    protected override void Awake()
    {
        System.Func<bool> HasDetectedPlayer()
        {
            return () => state == AgentState.TALKTOPLAYER;
        }

        System.Func<bool> HasHeardSound()
        {
            // Operator precedence reads this as (a closest hole is set and differs from
            // CurrentArea) OR ReturnToInitialArea, so the return flag alone is enough to trigger a
            // move.
            return () => CaveHole.closestToLastSound != null && CaveHole.closestToLastSound != CurrentArea || ReturnToInitialArea;
        }

        System.Func<bool> IsThroughHole()
        {
            return () => WentThroughHole;
        }

        System.Func<bool> ReturnToProwl()
        {
            // The chase ends when the player leaves the current area or after an attack.
            return () => !CurrentArea.PlayerIsInArea || AttackedPlayer;
        }

        // base.Awake runs first so the state machine exists before transitions are added;
        // CurrentArea then starts as InitialArea.
        base.Awake();
        CaveRoom = GetComponentInParent<MonsterCaveRoomManager>();
        CurrentArea = InitialArea;
        defaultState = new Prowl(this);

        var gotoHole = new UseHole(this);
        var chase = new Chase(this);

        _stateMachine.AddTransition(defaultState, gotoHole, HasHeardSound());
        _stateMachine.AddTransition(defaultState, chase, HasDetectedPlayer());
        _stateMachine.AddTransition(gotoHole, defaultState, IsThroughHole());
        _stateMachine.AddTransition(chase, defaultState, ReturnToProwl()); 
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        PlayBreathingSFX(1);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        PlayBreathingSFX(0);
    }

    public bool WentThroughHole { get; set; }
    public bool ReturnToInitialArea { get; set; }
    public bool AttackedPlayer { get; set; }

    /// <summary>
    /// Waits TimeBeforeReturn seconds, then flags a return unless the current area is clogged.
    /// </summary>
    public IEnumerator ReturnToInitialAreaCoroutine()
    {
        yield return new WaitForSeconds(TimeBeforeReturn);

        if (!CurrentArea.IsClogged)
            ReturnToInitialArea = true;
    }

    public Coroutine returnToInitial;

    public override void TalkToPlayer(float stopDistance)
    {
        // A detection outside the monster's area is dropped and the field of view's CaughtPlayer
        // flag is reset. Unlike the base version, this method neither blocks the player nor hides
        // the UI.
        if (!CurrentArea.PlayerIsInArea)
        {
            FieldOfView.CaughtPlayer = false;
            return;
        }
        
        Target = PlayerController.Instance.gameObject;
        StopDistance = stopDistance;
        
        state = AgentState.TALKTOPLAYER;
        
        Replan = true;
    }
    
    public void PlayBreathingSFX(int playInt)
    {
        // Any positive value creates and starts a new instance; zero or less stops and releases
        // the current instance with a fade-out.
        bool wantToPlay = playInt > 0;
        if (wantToPlay  && !breathingSFX.IsNull)
        {
            breathingSFXInstance = RuntimeManager.CreateInstance(breathingSFX);
            RuntimeManager.AttachInstanceToGameObject(breathingSFXInstance, transform);
            breathingSFXInstance.start();
        }
        else if (!wantToPlay && breathingSFXInstance.isValid())
        {
            breathingSFXInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            breathingSFXInstance.release();
        }
    }
}
