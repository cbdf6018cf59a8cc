/*
 * Each time this object is enabled, opens every listed tutorial that is not yet discovered and
 * whose Lua condition, if it has one, evaluates true. Null entries and entries without a tutorial
 * are skipped.
 */
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ShowTutorialOnEnable : MonoBehaviour
{
    [SerializeField]
    TutorialCondition[] tutorials;

    private void OnEnable()
    {
        foreach (TutorialCondition tutorialCondition in tutorials)
        {
            if (tutorialCondition == null) { continue; }
            if (tutorialCondition.tutorial == null) { continue; }

            if (!tutorialCondition.tutorial.Discovered)
            {
                if (!string.IsNullOrEmpty(tutorialCondition.luaCondition))
                {
                    // An empty condition counts as passing. A non-empty one is run through the
                    // Dialogue System's Lua, and its boolean result gates the window.
                    if (!Lua.Run(tutorialCondition.luaCondition).asBool) { continue; }
                }
                    
                    
                TutorialManager.OpenTutorialWindow(tutorialCondition.tutorial.name, null);
            }
        }
    }
}

[Serializable]
public class TutorialCondition
{
    public Tutorial tutorial;
    public string luaCondition;
}
