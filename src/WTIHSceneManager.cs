/*
 * Base class for scene managers that set up their scene when the save system applies data.
 * LoadSceneState runs once per subscription. In the editor, a testing flag also calls it after 0.1
 * s and forces SceneHandler.loadingFrom to the chosen test value.
 */
using PixelCrushers;
using UnityEngine;

public class WTIHSceneManager : MonoBehaviour
{
    [Header("For Testing Only")]
    [SerializeField] protected SceneHandler.LoadingFrom testingFrom;
    [SerializeField] protected bool testingScene = false;

    protected virtual void OnEnable()
    {
        if (!Application.isEditor) { testingScene = false; }
        // Removing before adding keeps at most one subscription across repeated enables.
        SaveSystem.saveDataApplied -= LoadSceneState;
        SaveSystem.saveDataApplied += LoadSceneState;

        if (testingScene)
        {
            Invoke("LoadSceneState", 0.1f);
        }
    }

    protected virtual void LoadSceneState()
    {
        // Unsubscribes first so a later save-data event does not run the setup again; subclasses
        // call the base first.
        SaveSystem.saveDataApplied -= LoadSceneState;

        if (testingScene)
        {
            SceneHandler.loadingFrom = testingFrom;
        }
    }

    protected virtual void OnDestroy()
    {
        SaveSystem.saveDataApplied -= LoadSceneState;
    }
}
