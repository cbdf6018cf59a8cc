/*
 * State that keeps an NPC near the player. Each Tick halts the NPC while the player is blocked,
 * dead or in conversation. Otherwise it walks toward the player and stops once MoveTowards reports
 * true for the stop distance.
 */
using UnityEngine;

public class FollowPlayer : IState
{
    private StateMachine _stateMachine;
    private NPCAgent _agent;
    
    /// <summary>
    /// The follow distance is fixed at 1.5 and ignores the agent's StopDistance.
    /// </summary>
    private float stopDistance = 1.5f;
    
    public FollowPlayer(NPCAgent agent)
    {
        _agent = agent;
    }
    
    public void Tick()
    {
        var state = PlayerController.Instance.CharacterState;
        if (state == CharacterController2D.State.BLOCKED || state == CharacterController2D.State.DEAD || state == CharacterController2D.State.CONVERSATION)
        {
            _agent.NPCController.StopMovement();
            return;
        }
        
        if (_agent.NPCController.MoveTowards(PlayerController.Instance.gameObject, stopDistance))
        {
            _agent.NPCController.StopMovement();
        }
    }
    
    public void OnEnter()
    {
    }

    public void OnExit()
    {
    }
}
