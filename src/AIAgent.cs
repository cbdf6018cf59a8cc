/*
 * Base class for AI characters. Awake fetches the NPCMovementController and builds an empty
 * StateMachine, which subclasses fill with their states and transitions. FixedUpdate ticks that
 * machine only while the movement controller reports NORMAL. Enabling the component, or the first
 * OnSaveDataApplied call, puts the machine into defaultState, which subclasses assign in their own
 * Awake. Outside callers such as TalkToPlayer write the public state enum and Target, and subclass
 * transition conditions read them.
 */
using System;
using UnityEngine;
using PixelCrushers;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

public class AIAgent : MonoBehaviour
{
    public enum AgentState{PASSIVE, TALKTOPLAYER, FOLLOWPLAYER, WAITAT}
    
    protected StateMachine _stateMachine;
    protected NPCMovementController _npc;
    public NPCMovementController NPCController { get { return _npc; } }
    
    public Interactable Interactable { get; set; }
    public bool IsSleeping { get; set; }
    public bool IsBlind { get; set; }
    public bool DetectedPlayer { get; set; }

    private bool alreadyApplied;
    
    public AgentState state;

    [SerializeField, Space]
    protected GameObject target;

    public GameObject Target
    {
        get { return target; }
        // Setting a new target first runs ClearTarget on the old one. This destroys an old
        // temporary target and releases a claimed AIUsable before the reference is replaced.
        set{ if(target != null) ClearTarget();
             target = value; }}
    
    public float StopDistance { get; set; }

    public bool Replan { get; set; }

    public bool ReachedTarget { get; set; }
    
    protected virtual void Awake()
    {
        _npc = GetComponent<NPCMovementController>();

        _stateMachine = new StateMachine();

        Interactable = GetComponentInChildren<Interactable>();

        Replan = false;

        // The 0.1 default applies only while StopDistance is still zero, so a non-zero value set
        // earlier is kept.
        if (StopDistance == 0) StopDistance = 0.1f;
    }

    protected virtual void FixedUpdate()
    {
        if (_npc.CharacterState == CharacterController2D.State.NORMAL)
            _stateMachine.Tick();
    }

    public void ClearTarget()
    {
        if (target == null)
            return;
        
        // A target is destroyed if its name contains "temporary" in any letter case; the rest of
        // the method still runs on the same reference.
        if (target != null && target.name.ToLower().Contains("temporary"))
            Destroy(Target);

        var usable = target.GetComponent<AIUsable>();
        if (usable == null) // hack to fetch usable on target child
            usable = target.GetComponentInParent<AIUsable>();
        
        // The usable is released only if this agent's controller is the one currently holding it.
        if (usable != null && usable.UsedBy == _npc)
            usable.UsedBy = null;

        target = null;
    }

    protected virtual void OnEnable()
    { 
        _stateMachine.SetState(defaultState);
    }

    protected virtual void OnDisable() { }

    public virtual void TalkToPlayer(float stopDistance)
    {
        Target = PlayerController.Instance.gameObject;
        StopDistance = stopDistance;

        state = AgentState.TALKTOPLAYER;
        
        // While the agent talks, the player's controls are blocked and the on-screen UI is hidden.
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
        UIManager.Instance.ToggleOnScreenUI(false, false);
        
        Replan = true;
    }
    
    protected IState defaultState;

    protected void OnSaveDataApplied()
    {
        // The guard means the save-data reset runs at most once per component; later calls do
        // nothing.
        if (alreadyApplied)
            return;
        alreadyApplied = true;
        
        _stateMachine.SetState(defaultState);
    }
}
