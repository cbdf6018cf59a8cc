using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Class <c>RebindingUI</c> used to verify the new inputs and perform the rebinding functionality
/// </summary>
public class RebindingUI : MonoBehaviour
{
    public delegate void RebindingPerformed();
    /// <summary>
    /// Raised after every reset or finished rebind so listeners can refresh displayed prompts.
    /// Invoked without a null check, so at least one subscriber must exist.
    /// </summary>
    public static event RebindingPerformed OnRebindingPerformed;

    private readonly string saveKey = "CONTROLS_OVERRIDE";

    private Transform topBoundary;
    private Transform bottomBoundary;

    [SerializeField] private TextMeshProUGUI resetText;
    [SerializeField] private Transform contentWindow;
    [SerializeField] private GameObject resetButton;

    private InputActionRebindingExtensions.RebindingOperation rebindingOperation;

    InputActionReference[] actionsReference; //Array to store all the actions rebinded 
    /// <summary>
    /// Keys are "actionId:bindingIndex", values are override paths.
    /// </summary>
    Dictionary<string, string> overridenControls; //Dictionary to store all the keybinds overriden, and by extension the default ones
    
    /// <summary>
    /// Loads the saved binding overrides and applies them
    /// </summary>
    public void ApplySavedBindings()
    {
        overridenControls = new Dictionary<string, string>();
        string data = SettingsStorer.Load(saveKey);
        // Empty save means no overrides, leaving the dictionary empty.
        if (string.IsNullOrEmpty(data)) return;

        // Saved format is entries separated by "|", each "actionId:bindingIndex;path". An entry
        // without ";" or ":" throws, and a repeated key throws on Add.
        string[] overrides = data.Split("|");
        foreach (string overRide in overrides)
        {
            string[] override_split = overRide.Split(";");
            string key = override_split[0];
            string value = override_split[1];

            overridenControls.Add(key, value);

            string[] override_key = key.Split(":");
            string id = override_key[0];
            int bindingIndex = int.Parse(override_key[1]);

            // Action ids come from the save; an id that no longer exists returns null and the next
            // line throws.
            InputAction action = GameManager.Instance.InputHandler.actions.FindAction(id);
            
            action.ApplyBindingOverride(bindingIndex, value);
        }
    }

    /// <summary>
    /// Saves the overriden bindings
    /// </summary>
    public void SaveOverridenBindings()
    {
        // Entries are joined with "|" and no trailing separator, matching the split in
        // ApplySavedBindings.
        string data = "";
        if (overridenControls != null)
        {
            foreach (KeyValuePair<string, string> pair in overridenControls)
            {
                string entry = pair.Key + ";" + pair.Value;

                if (!string.IsNullOrEmpty(data)) { data += "|"; }
                data += entry;
            }
        }

        SettingsStorer.Save(saveKey, data);
    }

    private void OnEnable()
    {
        SettingsWindowManager.SetScroll(contentWindow.transform);

        resetText.text = DialogueManager.GetLocalizedText("Settings_Label_Reset");
    }

    /// <summary>
    /// Called when reseting Rebinded Controls back to Default
    /// </summary>
    public void ResetControlsToDefault()
    {
        // Clears both the live overrides and the dictionary, so the next save stores an empty
        // string.
        InputActionRebindingExtensions.RemoveAllBindingOverrides(GameManager.Instance.InputHandler.actions);
        overridenControls = new Dictionary<string, string>();
        OnRebindingPerformed.Invoke();
    }

    /// <summary>
    /// Called when the player interacts to start the rebinding interaction
    /// </summary>
    /// <param name="action">Action to be rebinded</param>
    /// <param name="bindingIndex">Index of the Binding to be changed</param>
    /// <param name="prompt">Prompt that stores the new input to be rebind</param>
    /// <param name="waitingForInput">Prompt indicating if the player is wating for rebind</param>
    public void StartRebinding(InputAction action, int bindingIndex, GameObject prompt, GameObject waitingForInput)
    {
        // All gameplay and UI input is stopped so the key pressed to rebind isn't also acted on;
        // EndRebinding turns it back on after a short delay.
        GameManager.Instance.InputHandler.DeactivateInput(); //Stop all inputs

        prompt.SetActive(false);
        waitingForInput.SetActive(true);

        int bindingIndexToUse = FindRealBindingIndex(action, bindingIndex);

        // Captured before rebinding so it can be restored if the new control is rejected, and
        // handed to a conflicting action.
        InputBinding originalBinding = action.bindings[bindingIndexToUse];
        rebindingOperation = action.PerformInteractiveRebinding(bindingIndexToUse)
            .OnApplyBinding((op, path) =>
            {
                string path_compare = path.ToLower();
                // Keyboard arrows and stick directions are never accepted (stick presses are); &&
                // binds tighter than ||, so this reads as (keyboard and arrow) or (stick and not
                // press).
                if (path_compare.Contains("keyboard") && path_compare.Contains("arrow") || path_compare.Contains("stick") && !path_compare.Contains("press"))
                {
                    Debug.Log("Newly selected control path is " + path + " but this control cannot be rebound. Cancelling action");
                    op.Cancel();
                }
                else
                {
                    if (path.Contains("Keyboard") && !path.Contains("Arrow"))
                    {
                        string[] path_split = path.Split("/");
                        // Strips the left/right side so either Shift, Ctrl, etc. maps to one
                        // generic key, e.g. "<Keyboard>/leftShift" becomes "<Keyboard>/shift".
                        path_split[1] = path_split[1].Replace("left", "").Replace("right", "").ToLower();
                        path = path_split[0] + "/" + path_split[1];
                    }
                    else if(action.bindings[bindingIndexToUse].groups == "PlayStation")
                    {
                        // Rewrites the device layout so the binding targets the scheme's gamepad
                        // layout; e.g. "<Gamepad>/rightTrigger" becomes
                        // "<DualShockGamepad>/rightTrigger".
                        path = "<DualShockGamepad>" + path.Split(">")[1];
                        if(path.Contains("Trigger")) path = path.Replace("Button", "");
                    }
                    else if (action.bindings[bindingIndexToUse].groups == "Switch")
                    {
                        path = "<SwitchProControllerHID>" + path.Split(">")[1];
                    }

                    action.ApplyBindingOverride(bindingIndexToUse, path);
                    op.Dispose();
                }
            })
            .OnComplete(operation =>
            {
                string spritePath = ButtonPrompt.BuildSpriteName(GameManager.Instance.InputHandler.currentControlScheme, action.controls[0]);

                // Rejects meta or "any" controls and any control without a prompt sprite,
                // restoring the previous binding and restarting the rebind.
                if (action.ToString().Contains("Meta") || action.ToString().Contains("/any")
                    || ButtonPrompt.GetSpriteFromAtlas(spritePath) == null) //If path is not vaild go back to start
                {
                    string key = action.id + ":" + bindingIndexToUse;
                    if (overridenControls.ContainsKey(key))
                    {
                        action.ApplyBindingOverride(bindingIndexToUse, overridenControls[key]);
                    }
                    else
                    {
                        action.ChangeBinding(bindingIndexToUse).To(originalBinding);
                    }

                    StartCoroutine(EndRebinding(prompt, waitingForInput));
                    // Passes the reference index, so FindRealBindingIndex applies the device offset
                    // once.
                    StartRebinding(action, bindingIndex, prompt, waitingForInput);
                    return;
                }

                string newPath = action.bindings[bindingIndexToUse].effectivePath;
                //Check if New Input is already in use by another action
                KeyValuePair<InputAction, int> conflictingAction = CheckForBindingInUse(newPath, action, bindingIndexToUse);

                //If so, store the replaced default input in the action that was previously using it
                if (conflictingAction.Key != null)
                {
                    // Swap: the conflicting action gets the binding this action had before, so no
                    // input is left bound twice.
                    AddOverrideToDictionary(conflictingAction.Key, conflictingAction.Value, originalBinding.effectivePath);
                }

                AddOverrideToDictionary(action, bindingIndexToUse, newPath);
                StartCoroutine(EndRebinding(prompt, waitingForInput));
                return;
            })

            .OnCancel(operation =>
            {
                StartCoroutine(EndRebinding(prompt, waitingForInput));
            });

        rebindingOperation.Start();
    }

    /// <summary>
    /// Find the right binding to rebind based on the current Input device
    /// </summary>
    /// <param name="action">Action to be rebinded</param>
    /// <param name="refBindingIndex">Binding index of the referenced element</param>
    /// <returns></returns>
    public static int FindRealBindingIndex(InputAction action, int refBindingIndex)
    {
        // The control scheme name doubles as the device layout tag, e.g. "Keyboard" becomes
        // "<Keyboard>".
        string device = "<" + GameManager.Instance.InputHandler.currentControlScheme + ">";
        for (int i = 0; i < action.bindings.Count; i++)
        {
            string bindingTest = action.bindings[i].path;
            if (bindingTest.Contains(device) || (device.Contains("PlayStation") && bindingTest.Contains("DualS")))
            {
                // The reference index is relative to the device's first binding, e.g. if Gamepad
                // bindings start at 3 and the reference is 1, binding 4 is used. With no match the
                // index is returned unchanged.
                refBindingIndex += i;
                break;
            }
        }

        return refBindingIndex;
    }

    /// <summary>
    /// Adds the new input to the dictionary
    /// </summary>
    /// <param name="action">Action to be rebind</param>
    /// <param name="bindingIndex">Binding index to be rebind</param>
    /// <param name="overridePath">New input path</param>
    private void AddOverrideToDictionary(InputAction action, int bindingIndex, string overridePath)
    {
        string key = action.id + ":" + bindingIndex;
        if (overridenControls == null) { overridenControls = new Dictionary<string, string>(); }
        if (overridenControls.ContainsKey(key))
        {
            overridenControls[key] = overridePath;
        }
        else
        {
            overridenControls.Add(key, overridePath);
        }

        action.ApplyBindingOverride(bindingIndex, overridePath);
    }

    /// <summary>
    /// Ends the rebinding interaction
    /// </summary>
    /// <param name="prompt">Prompt containing the input</param>
    /// <param name="waitingForInput">Prompt indicating if it's waitng for rebinding</param>
    IEnumerator EndRebinding(GameObject prompt, GameObject waitingForInput)
    {
        prompt.SetActive(true);
        waitingForInput.SetActive(false);
        OnRebindingPerformed.Invoke();
        // Disposing here frees the operation on every path; it must not be reused afterwards.
        rebindingOperation.Dispose();

        // Real-time wait so the delay still runs while the game is paused.
        yield return new WaitForSecondsRealtime(0.25f);
        GameManager.Instance.InputHandler.ActivateInput();
    }

    /// <summary>
    /// Check if the new input is already in use by another action
    /// </summary>
    /// <param name="newEffectivePath">New input path</param>
    /// <param name="actionToRebind">Action to be rebind</param>
    /// <param name="bindingIndex">Binding index to be rebind</param>
    /// <returns>Returns the action field that is storing the conflicting input</returns>
    private KeyValuePair<InputAction, int> CheckForBindingInUse(string newEffectivePath, InputAction actionToRebind, int bindingIndex)
    {
        // Iterate through all the actions in the same action map
        foreach (InputAction otherAction in actionToRebind.actionMap.actions)
        {
            bool isComposite = otherAction.bindings[0].isComposite;
            // Composite actions are checked against themselves too, so two parts of one composite
            // cannot share a control.
            if (!isComposite && otherAction.id == actionToRebind.id)
            {
                continue;
            }

            for (int i = 0; i < otherAction.bindings.Count; i++)
            {
                string currentPath = otherAction.bindings[i].overridePath != null ? otherAction.bindings[i].overridePath : otherAction.bindings[i].effectivePath;
                if (currentPath == newEffectivePath)
                {
                    // Skips only the exact binding being rebound.
                    if (isComposite && bindingIndex == i)
                    {
                        continue;
                    }

                    return new KeyValuePair<InputAction, int>(otherAction, i);
                }
            }
        }
        // A null Key means no conflict.
        return new KeyValuePair<InputAction, int>(null, 0);
    }
}
