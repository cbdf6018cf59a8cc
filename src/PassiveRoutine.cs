/*
 * Drives an NPC's daily routine as a nested state machine that cycles between finding a task,
 * walking to it and performing it. Any-state transitions jump to a walk when the agent must
 * replan, or to a door when it is in the wrong location. Tick only forwards to the inner machine,
 * which starts in the task search.
 */
using System.Linq.Expressions;
using FMODUnity;
using UnityEngine;

public class PassiveRoutine : IState
{
	protected StateMachine _stateMachine;
	protected NPCAgent _agent;
	public PassiveRoutine(NPCAgent agent, NPCMovementController npc)
	{
		_stateMachine = new StateMachine();
		_agent = agent;

		var getNextTask = new GetNextTask(agent);
		var performAction = new PerformAction(npc, agent);
		var moveTo = new MoveTo(agent);
		var useDoor = new UseDoor(agent);

		// Each condition tests Target for null before calling the helpers, which dereference it.
		At(getNextTask, moveTo, () => agent.Target != null && !agent.ReachedTarget && !IsBlockedWithTemporaryTarget(agent));
		// A temporary target blocked by a wall or edge counts as reached, so the action is
		// performed where the agent stopped.
		At(moveTo, performAction, () => agent.Target != null && (agent.ReachedTarget || IsBlockedWithTemporaryTarget(agent)));
		At(moveTo, getNextTask, () => _agent.Target == null && !agent.ReachedTarget);
		At(getNextTask, performAction, () => agent.Target != null && InReachOfTarget(agent));
		At(performAction, getNextTask, () => agent.Target == null);

		At(useDoor, moveTo, () => agent.FinishedUsingDoor);

		_stateMachine.AddAnyTransition(moveTo, () => agent.Target != null && agent.Replan && _stateMachine.GetCurrentState() != moveTo);
		_stateMachine.AddAnyTransition(useDoor, () => !agent.CheckCorrectLocation());
		_stateMachine.SetState(getNextTask);
	}

	void At(IState from, IState to, System.Func<bool> condition)
	{
		_stateMachine.AddTransition(from, to, condition);
	}

	public void Tick()
	{
		_stateMachine.Tick();
	}

	public void OnEnter()
	{

	}

	public void OnExit()
	{
	}


	bool InReachOfTarget(NPCAgent agent) {
		return Mathf.Abs(agent.Target.transform.position.x - agent.transform.position.x) <= agent.StopDistance;
	}

	/// <summary>
	/// Matches the "Temporary Target" objects that GetNextTask creates, ignoring case.
	/// </summary>
	bool IsBlockedWithTemporaryTarget(NPCAgent agent) {
		return agent.Target.name.ToLower().Contains("temporary") && (agent.NPCController.Collisions.detectedEdge || agent.NPCController.Collisions.detectedWall);
	}
}
