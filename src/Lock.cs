/*
 * Saves and restores a lock's type through the PixelCrushers save system. Setting the type during
 * play runs the lock's Lua code and its success event.
 */
using PixelCrushers;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(CallSaveMethodsOnEvent))]
public class Lock : Saver
{
    [SerializeField] private LockType lockType;
    public LockType LockType
    {
        get => lockType; 
        // Any assignment runs the Lua code if some is set, but onSuccess fires only when the new
        // type is NONE.
        set
        {
            lockType = value;
            if (!string.IsNullOrEmpty(onSuccessLuaCode))
            {
                PixelCrushers.DialogueSystem.Lua.Run(onSuccessLuaCode);
            }
            if (lockType == LockType.NONE)
            {
                onSuccess?.Invoke();
            }
        }
    }
    public Sprite[] lockCode;
    public Item requiredKey;
    public Animator LockAnimator;
    [TextArea]
    [SerializeField] private string onSuccessLuaCode;
    [SerializeField] private UnityEvent onSuccess;
    private LockData l_data = new LockData();
    
    public override string RecordData ()
    {
        l_data.hasSaveData = true;
        l_data.lockIndex = (int)lockType;
        return SaveSystem.Serialize(l_data);
    }
    
    public override void ApplyData (string s)
    {
        LockData lockData = SaveSystem.Deserialize<LockData>(s, l_data);
        if (lockData == null) return;
        l_data = lockData;
        if(l_data.hasSaveData)
        {
            // On load the field is written directly, bypassing the setter, so neither the Lua code
            // nor onSuccess runs. Data without hasSaveData leaves the lock as authored.
            lockType = (LockType)lockData.lockIndex;
            if (LockAnimator != null)
            {
                LockAnimator.SetTrigger(lockType == LockType.NONE ? "Unlock" : "Lock");
            }
        }
    }
}
