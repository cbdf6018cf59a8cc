/*
 * Walks the agent toward its Target until it is within StopDistance. When the controller disallows
 * interaction during movement, the agent's interactable is hidden for the walk and shown again on
 * exit.
 */
using UnityEngine;

class MoveTo : IState
{
    readonly AIAgent _agent;

    public MoveTo(AIAgent agent)
    {
        _agent = agent;
    }
    public void Tick()
    {
        if (!_agent.ReachedTarget)
        {
            _agent.ReachedTarget = _agent.NPCController.MoveTowards(_agent.Target, _agent.StopDistance);
        }
    }

    public void OnEnter()
    {
        if (!_agent.NPCController.enableInteractionDuringMovement && _agent.Interactable != null)
        {
            _agent.Interactable.gameObject.SetActive(false);
        }
        // Compares x distance up front, so an agent already within reach counts as arrived without
        // moving.
        _agent.ReachedTarget = Mathf.Abs(_agent.Target.transform.position.x - _agent.transform.position.x) <= _agent.StopDistance;
    }

    public void OnExit()
    {
        _agent.NPCController.StopMovement();
        // With a stop distance of 0.1 or less, the agent is snapped onto the target's x as the
        // state ends.
        if (_agent.StopDistance <= 0.1f && _agent.Target != null) {
            _agent.transform.position = new Vector3(_agent.Target.transform.position.x, _agent.transform.position.y, _agent.transform.position.z);
        } 
        _agent.ReachedTarget = false;
        if (!_agent.NPCController.enableInteractionDuringMovement && _agent.Interactable != null)
        {
            _agent.Interactable.gameObject.SetActive(true);
        }
    }
}
