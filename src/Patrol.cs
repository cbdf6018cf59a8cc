/*
 * Holds a patrol agent at its current point for a random time, optionally rotating it once after a
 * set interval, then advances the agent's point index. OnExit hands that point's position to the
 * agent as its Target, stops the rotation and turns the loop sound back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Patrol : IState
{
    readonly PatrolAgent _agent;
    AIUsable[] patrolPoints;
    float[] timeRange;
    float timeElapsed;
    float timeToWait;
    float rotationIntervals;
    Coroutine rotationCoroutine;

    public Patrol(PatrolAgent agent, AIUsable[] points, float[] timings, float secPerRotation)
    {
        _agent = agent;
        patrolPoints = points;
        timeRange = timings;
        rotationIntervals = secPerRotation;
    }
    public void Tick()
    {
        timeElapsed += Time.fixedDeltaTime;
        if (timeElapsed >= timeToWait)
        {
            _agent.CurrentPatrolPoint++;
            // Wraps the index: with three points, 2 becomes 0.
            _agent.CurrentPatrolPoint %= patrolPoints.Length;
        }
    }

    public void OnEnter()
    {
        // timings needs at least two entries, read as the lower and upper bounds of the wait.
        timeToWait = Random.Range(timeRange[0], timeRange[1]);
        timeElapsed = 0;
        // Intervals of 0.1 s or less turn the rotation off.
        if (rotationIntervals > 0.1f) {
            rotationCoroutine = _agent.StartCoroutine(RotateDuringPatrol(rotationIntervals));
        }
        _agent.PlayLoopSFX(false);
    }

    public void OnExit()
    {
        _agent.Target = patrolPoints[_agent.CurrentPatrolPoint].Position;
        if (rotationCoroutine != null) {
            _agent.StopCoroutine(rotationCoroutine);
            rotationCoroutine = null;
        }
        _agent.PlayLoopSFX(true);
    }

    IEnumerator RotateDuringPatrol(float x)
    {
        // Waits x seconds and then rotates the agent a single time.
        yield return new WaitForSeconds(x);
        _agent.NPCController.Rotate();
    }
}
