/*
 * Shows this object only while the ox house level is at least requireOxLevel. The check runs on
 * enable in scenes whose name contains "Player", and again after save data is applied.
 */
using PixelCrushers;
using UnityEngine;

public class UnlockableCampObject : MonoBehaviour
{
    [SerializeField] private int requireOxLevel;

    protected virtual void OnEnable()
    {
        SaveSystem.saveDataApplied += CheckPresenceInScene;
        if ( SceneHandler.GetCurrentScene().name.Contains("Player"))
        {
            CheckPresenceInScene();
        }
    }
    
    protected virtual void OnDisable()
    {
        SaveSystem.saveDataApplied -= CheckPresenceInScene;
    }

    public void CheckPresenceInScene()
    {
        int level = PlayerVillageManager.GetOxHouseLevel();
        // Hiding the object runs OnDisable, which unsubscribes it, so it stays hidden until
        // something enables it again.
        gameObject.SetActive(level >= requireOxLevel);
    }
}
