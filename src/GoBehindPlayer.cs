/*
 * State that parks the NPC beside the player. OnEnter creates a bare GameObject to act as a moving
 * waypoint. Each Tick moves that waypoint to a point 3 units from the player on the NPC's own side
 * and walks the NPC there, and OnExit destroys it. Tick relies on OnEnter having run first.
 */
using UnityEngine;

public class GoBehindPlayer : IState
{
    private StateMachine _stateMachine;
    private NPCAgent _agent;
    
    private float stopDistance = 3f;
    
    private GameObject temporaryTarget;
    
    public GoBehindPlayer(NPCAgent agent)
    {
        _agent = agent;
    }
    
    public void Tick()
    {
        temporaryTarget.transform.position = SetTargetPosition();
        // Arrival uses a 0.1 stop distance; once there, the NPC stops and turns to face the
        // player.
        if (_agent.NPCController.MoveTowards(temporaryTarget, 0.1f))
        {
            _agent.NPCController.StopMovement();
            if (PlayerController.Instance.transform.position.x < _agent.transform.position.x)
            {
                _agent.NPCController.Rotate(CharacterController2D.DirectionFacing.LEFT);
            }
            else if (PlayerController.Instance.transform.position.x >= _agent.transform.position.x)
            {
                _agent.NPCController.Rotate(CharacterController2D.DirectionFacing.RIGHT);
            } 
        }
    }
    
    public void OnEnter()
    {
        temporaryTarget = new GameObject("Behind Player");
    }

    public void OnExit()
    {
        Object.Destroy(temporaryTarget);
    }
    
    private Vector3 SetTargetPosition()
    {
        var posX = PlayerController.Instance.transform.position.x;
        // Example: with the player at x=2, an NPC at x=6 gets a target of x=5, and an NPC at x=-1
        // gets a target of x=-1.
        if (PlayerController.Instance.transform.position.x < _agent.transform.position.x)
        {
            posX += stopDistance;
        }
        else if (PlayerController.Instance.transform.position.x >= _agent.transform.position.x)
        {
            posX -= stopDistance;
        }
        
        // The two-argument constructor leaves z at 0.
        return new Vector3(posX, PlayerController.Instance.transform.position.y);
    }
}
