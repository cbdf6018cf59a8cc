/*
 * Keeps a cave monster roaming its current area. Each pick targets the player when the player is
 * in the area, otherwise a new random point object. Tick walks there, then starts one wait
 * coroutine that picks the next target after the agent's wait time. Reset stops that coroutine and
 * destroys generated point objects; it runs before every pick and on exit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Prowl : IState
{
    MonsterCaveAgent _agent;
    BoxCollider2D currentArea;
    GameObject nextTarget;
    Coroutine WaitingForNextProwl;
    bool reachedTarget = false;
    /// <summary>
    /// x of the previous prowl point, used to keep consecutive points apart.
    /// </summary>
    float lastXPos = 0;

    public Prowl(MonsterCaveAgent agent)
    {
        _agent = agent;
    }
    public void Tick()
    {
        if (!reachedTarget)
        {
            reachedTarget = _agent.NPCController.MoveTowards(nextTarget, _agent.StopDistance);
            // The player leaving the area counts as arrival, so the monster waits and then picks a
            // new target.
            if (nextTarget == PlayerController.Instance.gameObject && !_agent.CurrentArea.PlayerIsInArea) {
                reachedTarget = true;
            }
        }
        else 
        { 
            //If reached target then wait according to agent's time to wait
            if (WaitingForNextProwl == null) {
                WaitingForNextProwl = _agent.StartCoroutine(WaitForNextProwl(_agent.TimeToWaitAtProwl));
            }
            _agent.NPCController.StopMovement();
        }
    }

    public void OnEnter()
    {
        GetNewProwlPoint();
    }

    public void OnExit()
    {
        Reset();
    }

    void GetNewProwlPoint()
    {
        Reset();
        if (_agent.CurrentArea.PlayerIsInArea) {
            nextTarget = PlayerController.Instance.gameObject;
            // The monster closes to 0.75 of the player but to 0.2 of a prowl point.
            _agent.StopDistance = 0.75f;
        } else {
            nextTarget = new GameObject("Next Prowl Point");
            Bounds agentArea = _agent.CurrentArea.prowlArea.bounds;
            // Points stay 2 units inside the prowl area. A point within 1.5 of the last one is
            // pushed 2 to the right and wrapped: with range 2 to 8 and a last point of 7, a draw
            // of 7.5 becomes 9.5 and then 3.5.
            float minXRange = agentArea.min.x + 2.0f;
            float maxXRange = agentArea.max.x - 2.0f;
            float nextXPos = Random.Range(minXRange, maxXRange);
            if (Mathf.Abs(nextXPos - lastXPos) < 1.5f) {
                nextXPos += 2f;
                if (nextXPos >= maxXRange) {
                    nextXPos = minXRange + (nextXPos - maxXRange);
                }
            }
            lastXPos = nextXPos;
            nextTarget.transform.position = new Vector3(nextXPos, _agent.transform.position.y, _agent.transform.position.z);    
            _agent.StopDistance = 0.2f; 
        }
               
        reachedTarget = false;
    }

    void Reset()
    {
        if (WaitingForNextProwl != null)
        {
            _agent.StopCoroutine(WaitingForNextProwl);
            WaitingForNextProwl = null;
        }
        // Only generated points, matched by name, are destroyed; a player target is left alone.
        if (nextTarget != null && nextTarget.name == "Next Prowl Point") {
            GameObject.Destroy(nextTarget);
        }
        
    }

    IEnumerator WaitForNextProwl(float timeToWait)
    {
        yield return new WaitForSeconds(timeToWait);
        // Reset inside this call clears the coroutine handle, so the next arrival starts a fresh
        // wait.
        GetNewProwlPoint();
    }
}
