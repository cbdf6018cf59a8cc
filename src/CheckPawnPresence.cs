/*
 * Shows or hides its own GameObject from a Lua condition each time save data is applied. An empty
 * condition leaves the active state unchanged.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class CheckPawnPresence : MonoBehaviour
{
    [TextArea] public string luaCondition;

    // Start is called before the first frame update
    void Start()
    {
        SaveSystem.saveDataApplied += OnSaveDataApplied;
    }

    private void OnDisable()
    {
        SaveSystem.saveDataApplied -= OnSaveDataApplied;
    }


    private void OnSaveDataApplied()
    {

        if (string.IsNullOrEmpty(luaCondition))
        {
            return;
        }

        bool result = Lua.Run($"return ({luaCondition})").asBool;
        // Deactivating the object fires OnDisable, which unsubscribes, so later loads won't switch
        // it back on.
        gameObject.SetActive(result);
    }
}
