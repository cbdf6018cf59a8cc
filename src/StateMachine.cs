/*
 * Drives an AI agent through IState objects. Each Tick first picks at most one transition and
 * switches to it, calling OnExit on the old state and then OnEnter on the new one. It then ticks
 * whichever state is current. Any-state transitions are checked before the current state's own,
 * and each list is checked in the order its transitions were added.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Runs the current state each tick and moves to another state when a transition's predicate
/// holds; transitions from any state are checked first.
/// </summary>
public class StateMachine
{
    private class Transition
    {
        public IState To;
        public Func<bool> Condition;
    }

    private IState currentState;
    private readonly Dictionary<IState, List<Transition>> transitions = new Dictionary<IState, List<Transition>>();
    private readonly List<Transition> anyTransitions = new List<Transition>();

    public void Tick()
    {
        Transition transition = GetTransition();
        if (transition != null) SetState(transition.To);
        currentState?.Tick();
    }

    public void SetState(IState state)
    {
        // Re-setting the same state is ignored, so OnExit and OnEnter never fire for a
        // self-transition; null is accepted and leaves no current state.
        if (state == currentState) return;
        currentState?.OnExit();
        currentState = state;
        currentState?.OnEnter();
    }

    public IState GetCurrentState() => currentState;

    public void AddTransition(IState from, IState to, Func<bool> predicate)
    {
        if (!transitions.TryGetValue(from, out List<Transition> list))
        {
            list = new List<Transition>();
            transitions[from] = list;
        }
        list.Add(new Transition { To = to, Condition = predicate });
    }

    public void AddAnyTransition(IState to, Func<bool> predicate)
    {
        anyTransitions.Add(new Transition { To = to, Condition = predicate });
    }

    private Transition GetTransition()
    {
        foreach (Transition transition in anyTransitions)
        {
            // Skipping any-transitions that lead to the current state lets later transitions still
            // be checked while such a predicate stays true; the first true predicate wins.
            if (transition.To != currentState && transition.Condition()) return transition;
        }
        if (currentState != null && transitions.TryGetValue(currentState, out List<Transition> list))
        {
            foreach (Transition transition in list)
            {
                if (transition.Condition()) return transition;
            }
        }
        return null;
    }
}
