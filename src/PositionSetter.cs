/*
 * Moves this transform along a day path: the curve gives the height and the gradient's red channel
 * gives the horizontal position.
 */
using UnityEngine;

public class PositionSetter : MonoBehaviour, DayNightInterface
{
    public AnimationCurve curve;
    public Gradient gradient;
    public Transform tt;
    public float initialPosition, finalPosition;
    public float initialHeight, finalHeight;

    public void GetComponent()
    {
        tt = GetComponent<Transform>();
        tt.localPosition = new Vector3 (tt.localPosition.x, initialHeight, tt.localPosition.z);
    }
    public void SetParameter(float time)
    {
        // Each axis interpolates between its initial and final value. For example, heights 0 to 10
        // with a curve value of 0.3 give y = 3, and positions -5 to 5 with red 0.5 give x = 0. z
        // is kept as it is.
        float altura = finalHeight - initialHeight;
        float alturaLocal = 0;
        alturaLocal = (altura * curve.Evaluate(time));
        alturaLocal += initialHeight;

        float distanciaHorizontal = finalPosition - initialPosition;
        float horizontalLocal = 0;
        horizontalLocal = (distanciaHorizontal * gradient.Evaluate(time).r);
        horizontalLocal += initialPosition;



        tt.localPosition = new Vector3(horizontalLocal, alturaLocal, tt.localPosition.z);
    }
}
