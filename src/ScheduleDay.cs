/*
 * Serializable list of one day's activities, indexed by NPCAgent's CurrentActivityIndex.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScheduleDay
{
    public List<ScheduleActivity> dailyActivities;

    public ScheduleDay(List<ScheduleActivity> s)
    {
        dailyActivities = s;
    }
}
