/*
 * Chooses an NPC's next target from its weekly schedule. Tick runs FindTask on its first tick,
 * then again each time accumulated fixed time reaches a delay drawn in OnEnter; OnExit zeroes the
 * timer so the next entry searches at once. FindTask picks the day and the activity for the
 * current hour and sets the stop distance. It then either places a new "Temporary Target" object
 * at a random x in the outskirts or a given area, or points the agent at an unused AIUsable of the
 * activity's type.
 */
using System.Linq;
using UnityEngine;

class GetNextTask : IState
{
    readonly NPCAgent _agent;
    /// <summary>
    /// Accumulated fixed time; zero means a search runs on the next Tick.
    /// </summary>
    float time;
    float nextCallDelay;
    PolygonCollider2D outsideBoundaries;


    public GetNextTask(NPCAgent agent)
    {
        _agent = agent;
    }

    public void Tick()
    {
        if (time == 0) {
            FindTask();
        }

        time += Time.fixedDeltaTime;
        if (time >= nextCallDelay) {
            time = 0;
        }

        
    }

    public void OnEnter()
    {
        // Integer overload, so the upper bound is excluded and the delay is 4 or 5 seconds.
        nextCallDelay = Random.Range(4, 6);

    }

    public void OnExit()
    {

        time = 0f;
    }


    void FindTask()
    {
        // Falls back to 0.1 first, so an empty schedule still leaves a stop distance; the
        // tolerance check writes only when the value differs by more than 0.1.
        if (System.Math.Abs(_agent.StopDistance - 0.1f) > 0.1f) {
            _agent.StopDistance = 0.1f;
        }
        
        if (_agent.schedule.Length == 0)
        {
            return;
        }
        // The day wraps over the schedule: day 9 with 7 entries gives index 2.
        var todaysIndex = GameManager.Instance.DayOfTheWeek % _agent.schedule.Length;
        var today = _agent.schedule[todaysIndex];
        _agent.CurrentDayIndex = todaysIndex;

        var currentHour = Mathf.FloorToInt(TimeManager.Instance.TimeOfDay);

        var currentActivityIndex = 0;
        // Steps past each activity whose endHour is at or before the current hour, wrapping to 0.
        // With end hours 8, 12 and 18, hour 13 picks index 2, while hour 20 passes all three and
        // wraps to 0.
        foreach (var activity in today.dailyActivities)
        {
            if (currentHour < activity.endHour)
            {
                break;
            }
            currentActivityIndex = (currentActivityIndex + 1) % today.dailyActivities.Count;

        }
        var currentActivity = today.dailyActivities[currentActivityIndex];
        _agent.CurrentActivityIndex = currentActivityIndex;
        if (System.Math.Abs(_agent.StopDistance - currentActivity.StopDistance) > 0.1f) {
            _agent.StopDistance = currentActivity.StopDistance;
        }

        if (currentActivity.use == AIUsable.UsableType.NULL)
        {
            _agent.Target = new GameObject("Temporary Target");
            // The boundary collider is found once and cached for later searches.
            if (outsideBoundaries == null) {
                outsideBoundaries = CameraManager.Instance.MainSceneCamera.transform.parent.GetComponentInChildren<PolygonCollider2D>();
            }
            var outsideBoundaryPoints = outsideBoundaries.GetPath(0);
            float maximum;
            float cityOutskirtsPosition;

            if (currentActivity.SpecificArea == null) {
                // Without an area the range runs from the path's second point plus 2.5 to its
                // first point minus 2.5; with one it is the area's bounds inset by 1 on each side.
                cityOutskirtsPosition = outsideBoundaryPoints[1].x + 2.5f;
            } else {
                Bounds area = currentActivity.SpecificArea.bounds;
                cityOutskirtsPosition = area.min.x + 1f;
            }

            if (currentActivity.SpecificArea == null) {
                maximum = outsideBoundaryPoints[0].x - 2.5f;
            } else {
                Bounds area = currentActivity.SpecificArea.bounds;
                maximum = area.max.x - 1f;
            }
            

            var targetPos = Mathf.RoundToInt(Random.Range(cityOutskirtsPosition, maximum));
            float newMaximum = Mathf.RoundToInt(maximum);

            // Inside a specific area, a zero or negative rounded x is replaced by its absolute
            // value.
            if (currentActivity.SpecificArea != null && targetPos < 0.5f) { 
                targetPos = Mathf.Abs(targetPos); 
            }

            if (TemporaryTarget.TargetsActive != null)  {
                // Steps right past x values already taken by other temporary targets, wrapping at
                // the rounded maximum and clamping to the left bound, so no two walkers share a
                // spot while a free one can be reached.
                int attempts = 0;
                while (TemporaryTarget.TargetsActive.ContainsValue(targetPos) && attempts++ < TemporaryTarget.TargetsActive.Count){
                    // Worked case: with a rounded maximum of 20 and left bound 3, a taken 19
                    // becomes 20 % 20 = 0, which is then raised to 3.
                    targetPos = (targetPos + 1) % (int)newMaximum;
                    if (targetPos < cityOutskirtsPosition) {
                        targetPos = Mathf.CeilToInt(cityOutskirtsPosition);
                    }
                }
            }
            _agent.Target.transform.position = new Vector3(targetPos, _agent.transform.position.y, _agent.transform.position.z);
            _agent.Target.AddComponent<TemporaryTarget>();
        }
        else
        {
            if (currentActivity.InLocation != null) 
            {
                // Only a usable with no current user qualifies; if none matches, Target keeps its
                // previous value.
                var usable = currentActivity.InLocation.usables.FirstOrDefault(x => x.Type == currentActivity.use && x.UsedBy == null);
                if (usable != null)
                    _agent.Target = usable.gameObject;
            } 
            else 
            {
                // Without a location, only usables not placed in any location are considered.
                var usable = AIUsable.AIUsables.FirstOrDefault(x => x.Type == currentActivity.use && x.UsedBy == null && x.LocatedIn == null);
                if (usable != null)
                    _agent.Target = usable.gameObject;
            }
            
        }
    }
}
