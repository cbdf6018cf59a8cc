/*
 * Keeps the input handler's control scheme suited to the hardware. On a Steam Deck it leaves the
 * keyboard scheme every frame, and SetDeviceScheme picks a scheme name from a device's layout and
 * product string.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

public class InputStateTracker : MonoBehaviour
{
    private float lastTimeScaleRecorded = 0f;
    private void Awake()
    {
        InputSystem.onDeviceChange += OnDeviceChange;
    }

    private void OnDestroy()
    {
        InputSystem.onDeviceChange -= OnDeviceChange;
    }

    private void Update()
    {
        // This runs each frame, so on a Steam Deck any switch back to the keyboard scheme is
        // undone on the next Update in favour of the current gamepad.
        if (SteamworksHandler.IsRunningOnSteamDeck() && GameManager.Instance.InputHandler != null && GameManager.Instance.InputHandler.currentControlScheme == "Keyboard")
        {
            GameManager.Instance.InputHandler.SwitchCurrentControlScheme(Gamepad.current);
        }
    }

    private void OnDeviceChange(InputDevice device, InputDeviceChange change)
    {
    }

    private void SetDeviceScheme(InputDevice device)
    {
        // Based on device description switch to different control scheme
        string deviceLayout = device.layout.ToLower();
        string deviceName = device.description.product.ToLower();
        Debug.Log($"The device layout is {deviceLayout} and the product is {deviceName}");

        Debug.Log($"{device.name} {device.displayName}");
        // Layout is tested before product name, so a keyboard or mouse always maps to "Keyboard".
        // A lowercased product containing "dualshock" maps to "Playstation", and any gamepad that
        // matches nothing falls to "Gamepad".
        if (deviceLayout is "keyboard" or "mouse")
        {
            GameManager.Instance.InputHandler.SwitchCurrentControlScheme("Keyboard", device);
        }
        else if (deviceName.Contains("dualsense") || deviceName.Contains("dualshock"))
        {
            GameManager.Instance.InputHandler.SwitchCurrentControlScheme("Playstation", device);
        }
        else if (deviceName.Contains("switch") || deviceName.Contains("nintendo"))
        {
            GameManager.Instance.InputHandler.SwitchCurrentControlScheme("Switch", device);
        }
        else
        {
            GameManager.Instance.InputHandler.SwitchCurrentControlScheme("Gamepad", device);
        }
    }
}
