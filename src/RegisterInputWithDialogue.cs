/*
 * Registers the player's UI confirm action with the input device manager, letting one instance at
 * a time hold the registration. A static flag marks it taken and a per-instance flag marks the
 * holder, so only that instance unregisters on disable.
 */
using PixelCrushers;
using UnityEngine;
using UnityEngine.InputSystem;

public class RegisterInputWithDialogue : MonoBehaviour
{
    protected static bool isRegistered = false;
    private bool didIRegister = false;

    InputActionAsset controls;

    InputAction confirmAction;

    InputAction navigateAction;

    InputAction cancelAction;


    void Awake()
    {
        // Needs the player's PlayerInput to exist when this awakes.
        controls = PlayerController.Instance.GetComponent<PlayerInput>().actions;

        confirmAction = controls.FindAction("UI/Confirm");
    }

    void OnEnable()
    {
        if (!isRegistered)
        {
            isRegistered = true;
            didIRegister = true;

            InputDeviceManager.RegisterInputAction(confirmAction.name, confirmAction);

        }
    }
    void OnDisable()
    {
        if (didIRegister)
        {
            isRegistered = false;
            didIRegister = false;

            InputDeviceManager.UnregisterInputAction(confirmAction.name);
        }
    }
}
