/*
 * Shows or hides its object according to a Lua condition, which is evaluated each time save data
 * is applied.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class CheckObjectScenePresence : MonoBehaviour
{
    [SerializeField][TextArea]
    private string luaCondition;

    protected bool active;

    protected virtual void OnEnable()
    {
        active = true;
    }

    protected virtual void Start()
    {
        PixelCrushers.SaveSystem.saveDataApplied += CheckPresence;
    }

    protected virtual void OnDisable()
    {
        PixelCrushers.SaveSystem.saveDataApplied -= CheckPresence;
    }

    public virtual void CheckPresence()
    {
        if (!string.IsNullOrEmpty(luaCondition))
        {
            // The condition is wrapped as a return expression so any Lua expression yields a
            // boolean. An empty condition leaves the object as it is.
            active = Lua.Run("return (" + luaCondition + ")").asBool;
            gameObject.SetActive(active);
        }
    }
}
