/*
 * Loads sample data for each listed FMOD event on Awake, so their first playback does not wait on
 * loading.
 */
using UnityEngine;
using FMODUnity;

public class FMODBankPreloader : MonoBehaviour
{
    [SerializeField] EventReference[] eventsToPreload;

    void Awake()
    {
        foreach(EventReference reference in eventsToPreload)
        {
            RuntimeManager.GetEventDescription(reference).loadSampleData();
        }
    }
}
