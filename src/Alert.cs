/*
 * A serializable value type that bundles what one alert message needs: its type, text, icon,
 * optional background and whether to play a sound. It can be edited in the inspector or built in
 * code through the constructor.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using DG.Tweening;
using TMPro;

[System.Serializable]
public struct Alert
{
    public enum AlertType {NEUTRAL, POSITIVE, NEGATIVE, ERROR}
    public AlertType type;
    public string message;
    public Sprite image;
    public Sprite background;
    public bool playSFX;

    /// <summary>
    /// The type falls back to NEUTRAL and the background to null when the caller leaves them out.
    /// </summary>
    public Alert(string m, Sprite i, bool withSFX, AlertType t = AlertType.NEUTRAL, Sprite b = null)
    {
        type = t;
        message = m;
        image = i;
        background = b;
        playSFX = withSFX;
    }
}
