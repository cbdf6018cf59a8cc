/*
 * Patrolling agent. It starts out targeting the first patrol point's Position and alternates
 * between a MoveTo state and a Patrol state. Patrol receives the points, the per-point wait range
 * and the rotation interval. MoveTo hands back to Patrol once ReachedTarget is set. Patrol leads
 * back to MoveTo when Target differs from the current patrol point's Position. PlayLoopSFX starts
 * or stops a looping sound attached to this transform.
 */
using System;
using FMOD.Studio;
using UnityEngine;
using FMODUnity;

[RequireComponent(typeof(NPCMovementController))]
public class PatrolAgent : AIAgent
{
    [SerializeField] protected AIUsable[] patrolPoints;
    [SerializeField] protected float[] timeRangeAtPoint;
    [SerializeField] protected float rotationIntervalsDuringPatrol;

    public int CurrentPatrolPoint { get; set; }
    
    [Space, SerializeField] private EventReference loopSFX;
    private EventInstance loopSFXInstance;
    
    protected override void Awake()
    {
        System.Func<bool> HasReachedTarget() { return () => ReachedTarget; }
        // This is true once Target no longer equals the Position of
        // patrolPoints[CurrentPatrolPoint].
        System.Func<bool> ContinueToNextPoint() { return () => Target != patrolPoints[CurrentPatrolPoint].Position; }
        
        
        base.Awake();
        // The backing field is written directly, which skips the Target setter's ClearTarget.
        // patrolPoints needs at least one entry here or indexing throws.
        target = patrolPoints[0].Position;
        CurrentPatrolPoint = 0;
        StopDistance = 0.1f;
        
        var moveToPosition = new MoveTo(this);
        defaultState = new Patrol(this, patrolPoints, timeRangeAtPoint, rotationIntervalsDuringPatrol);

        At(moveToPosition, defaultState, HasReachedTarget());
        At(defaultState, moveToPosition, ContinueToNextPoint());
    }

    private void At(IState from, IState to, Func<bool> condition) => _stateMachine.AddTransition(from, to, condition);

    public void PlayLoopSFX(bool play)
    {
        // Returns early when asked to play with no event set, or to stop with no valid instance.
        if ((play && loopSFX.IsNull) || (!play && !loopSFXInstance.isValid()))
            return;
        
        if (play)
        {
            loopSFXInstance = RuntimeManager.CreateInstance(loopSFX);
            RuntimeManager.AttachInstanceToGameObject(loopSFXInstance, transform);
            loopSFXInstance.start();
        }
        else
        {
            loopSFXInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            loopSFXInstance.release();
        }
    }
}
