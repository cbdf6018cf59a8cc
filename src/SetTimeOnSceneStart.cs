/*
 * Sets the time of day to a configured value whenever this object is enabled.
 */
using UnityEngine;

public class SetTimeOnSceneStart : MonoBehaviour
{
    [SerializeField] private int timeToStartAt;


    void OnEnable()
    {
        TimeManager.Instance.SetTimeOfDay(timeToStartAt);
    }

}
