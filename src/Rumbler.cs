/*
 * Static helpers that set or clear motor speeds on the current gamepad. Both return early for the
 * Keyboard control scheme or when no gamepad is present, but only StartRumble checks allowRumble,
 * so StopRumble can still stop the motors after rumble is disabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
public static class Rumbler
{
    /// <summary>
    /// Global switch, checked only by StartRumble.
    /// </summary>
    public static bool allowRumble = true;

    //Start rumble
    public static void StartRumble(float low, float high)
    {
        if (GameManager.Instance.InputHandler.currentControlScheme == "Keyboard" || !allowRumble) return;


        Gamepad gamepad = Gamepad.current;
        if (gamepad == null)
        {
            Debug.Log("No gamepad connected");
            return;
        }

        gamepad.SetMotorSpeeds(low, high);
    }

    //Stop Rumble
    public static void StopRumble()
    {
        if (GameManager.Instance.InputHandler.currentControlScheme == "Keyboard") return;

        Gamepad gamepad = Gamepad.current;
        if (gamepad == null)
        {
            Debug.Log("No gamepad connected");
            return;
        }

        gamepad.SetMotorSpeeds(0, 0);
    }
}
