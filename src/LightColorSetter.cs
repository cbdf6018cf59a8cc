/*
 * Colors every child Light2D with the gradient value sampled at the day-night time. GetComponent
 * must run first to fill the lights array; DayNightManager does this on enable.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class LightColorSetter : MonoBehaviour, DayNightInterface
{
    public Gradient gradient;
    public UnityEngine.Rendering.Universal.Light2D[] lights;

    public void GetComponent()
    {
        lights = GetComponentsInChildren<UnityEngine.Rendering.Universal.Light2D>();
    }

    public void SetParameter(float time)
    {
        foreach(UnityEngine.Rendering.Universal.Light2D light in lights)
        {
            light.color = gradient.Evaluate(time);
        }
    }
}
