/*
 * Tints this object's SpriteRenderer with the gradient color at the given day-night time.
 */
using UnityEngine;

public class MaterialColorSetter : MonoBehaviour, DayNightInterface
{

    public Gradient gradient;
    public SpriteRenderer sr;

    public void GetComponent()
    {
        sr = GetComponent<SpriteRenderer>();
    }
    public void SetParameter(float time)
    {
        sr.color = gradient.Evaluate(time);
    }
}
