/*
 * Keeps the in-game clock as a singleton. FixedUpdate advances the seconds elapsed in the day and
 * derives the hour from them. At the end of the day it wraps to zero and raises the static
 * OnNewDay event. Each step pushes the normalized time to the child DayNightManager and the hour
 * to the FMOD parameter "Time". Lua scripts can set and read the clock through functions
 * registered by the singleton. SetTempTime and ResetToPreviousTime let the hour be changed for a
 * while and then put back.
 */
using DG.Tweening;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class TimeManager : MonoBehaviour
{
    static TimeManager instance;
    public static TimeManager Instance { get { return instance; } }

    DayNightManager dayNight;

    [Header("Time Parameters")]
    [SerializeField]
    float timeSpeed = 1;
    public int daysPerWeek = 7;
    public int weeksPerMonths = 4;
    public int monthsPerYear = 12;
    [SerializeField]
    float daytimeHour = 6f, nighttimeHour = 18;

    [Header("Current Day Values")]
    [SerializeField]
    float timePassing;
    [SerializeField]
    float resetDayValue;
    [SerializeField]
    float realMinutesPerDay;
    [SerializeField]
    bool randomDayStart, startOnDaytime;

    public float TimeOfDay => timeOfDay;
    /// <summary>
    /// timePassing counts seconds within the day, from 0 up to resetDayValue; timeOfDay is the hour
    /// from 0 to 24.
    /// </summary>
    public float TimeOfDayInSeconds => timePassing;
    public float SecondsInDay => resetDayValue;
    [Range(0, 24)][SerializeField]
    float timeOfDay;

    Coroutine speedChange;

    public delegate void NewDay();
    public static event NewDay OnNewDay;
    float previousTime;
        
    /// <summary>
    /// A duplicate destroys itself and returns before subscribing, so only the first manager adds
    /// UpdateCalendar to the static event.
    /// </summary>
    protected void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            instance = this;
        }

        dayNight = GetComponentInChildren<DayNightManager>();

        Initiate();
        OnNewDay += UpdateCalendar;
    }

    // The event is static: a manager left behind with its scene must not count the days again.
    private void OnDestroy()
    {
        OnNewDay -= UpdateCalendar;
    }

    private void Update()
    {
        SceneHandler.FramesSinceLoad++;
    }

    private void FixedUpdate()
    {
        // This is not the best way to do it but it`ll have to stay like this for now.
        if (Time.timeScale > 0.5f)
            if (SceneHandler.GetCurrentScene().name != "StartMenu") { PassTime(); }
    }

    private void OnEnable()
    {
        // OnEnable still runs on a duplicate, because Destroy is deferred. This guard keeps such a
        // duplicate from re-registering or unregistering the singleton's Lua functions.
        if (instance != this) { return; }
        Lua.RegisterFunction("ChangeTime", this, SymbolExtensions.GetMethodInfo(() => ChangeTime(0)));
        Lua.RegisterFunction("GetTimeOfDay", this, SymbolExtensions.GetMethodInfo(() => GetTimeOfDay()));
    }

    private void OnDisable()
    {
        if (instance != this) { return; }
        Lua.UnregisterFunction("ChangeTime");
        Lua.UnregisterFunction("GetTimeOfDay");
    }

    private void ChangeTime(double newTime)
    {
        // Only the whole hour is used. With resetDayValue 1440, ChangeTime(14.75) sets timePassing
        // to 1440 × 14 / 24 = 840 and the day-night time to 0.583.
        timePassing = (resetDayValue * ((int)newTime) / 24f);
        dayNight.time = timePassing / resetDayValue;
    }

    private string GetTimeOfDay()
    {
        int hours = Mathf.FloorToInt(timeOfDay);
        int minutes = Mathf.RoundToInt((timeOfDay - hours) * 60);

        string language = Localization.Language;
        bool western = language == "Default" || language == "English" || language == "Spanish";
        bool japanese = language == "Japanese";
        bool chinese = language == "Chinese";

        // Only hour 0 becomes 12. Because morning ends at 13:00, 12:30 shows as "12:30 a.m" and
        // 14.5 shows as "14:30 p.m".
        if (hours == 0 && western) { hours = 12; }

        bool morning = timeOfDay < 13.00f;

        string result = ((hours < 10) ? ("0" + hours.ToString()) : hours.ToString()) + (japanese ? "時" : ":") + ((minutes < 10) ? ("0" + minutes.ToString()) : minutes.ToString());

        if (western)
        {
            result += morning ? " a.m" : " p.m";
        }
        else if (japanese)
        {
            result = (morning ? "午前" : "午後") + result + "分";
        }
        else if (chinese)
        {
            result = "上午" + result;
        }

        return result;
    }

    private void Initiate()
    {
        if (GameManager.Instance == null || !GameManager.Instance.DebugMode) { timeSpeed = 1f; }        
        // This is the real seconds per game day. With realMinutesPerDay 24 it is 1440, and
        // timePassing / 60 then runs from 0 to 24, so each real second is one game minute.
        resetDayValue = 60f * realMinutesPerDay;
        previousTime = -1;

        if (randomDayStart)
            timeOfDay = Random.Range(0f, 24f);
        
        if (startOnDaytime)
        {
            if (timeOfDay < 8.5f) { timeOfDay = 8.5f; }
            if (timeOfDay > 16f) { timeOfDay = 16f; }
        }

        timePassing = (resetDayValue * timeOfDay / 24f);
        dayNight.time = timePassing / resetDayValue;
        RuntimeManager.StudioSystem.setParameterByName("Time", timeOfDay);
    }

    private void PassTime()
    {
        // FixedUpdate calls this only while timeScale is above 0.5 and the current scene is not
        // "StartMenu".
        timePassing += 1 * Time.fixedDeltaTime * timeSpeed;
        timeOfDay = timePassing / 60f;

        // On wrap, timePassing restarts at 0 without carrying the overshoot. OnNewDay subscribers,
        // including UpdateCalendar, run before the new time is pushed.
        if (timePassing >= resetDayValue)
        {
            timePassing = 0;
            if (OnNewDay != null)
                OnNewDay();            
        }

        dayNight.time = timePassing / resetDayValue;
        RuntimeManager.StudioSystem.setParameterByName("Time", timeOfDay);
    }

    private void UpdateCalendar()
    {
        GameManager.Instance.IncreaseDaysCount();
    }

    public bool IsDaytime()
    {
        // Both bounds are exclusive, so with hours 6 and 18 exactly 6.0 and 18.0 count as night.
        return timeOfDay > daytimeHour && timeOfDay < nighttimeHour;
    }

    public void SetGameSpeed(float speed)
    {
        Time.timeScale = speed;        
    }

    public void SetTimeOfDay(float newHour)
    {
        timeOfDay = newHour;
        timePassing = (resetDayValue * timeOfDay / 24f);
    }

    public void SetTempTime(float tempHour)
    {
        // previousTime is -1 when no temporary time is active. Only the first call in a row
        // records the real hour, so chained temporary times still restore to it.
        if (previousTime < 0) { previousTime = timeOfDay; }
        timeOfDay = tempHour;
        timePassing = (resetDayValue * timeOfDay / 24f);
    }

    public void ResetToPreviousTime()
    {
        timeOfDay = previousTime;
        timePassing = (resetDayValue * timeOfDay / 24f);
        previousTime = -1;
    }
}
