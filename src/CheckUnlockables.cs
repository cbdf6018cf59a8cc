/*
 * Each time it is enabled, asks unlockable objects to check whether they belong in the scene.
 */
using UnityEngine;

public class CheckUnlockables : MonoBehaviour
{
    [SerializeField] Transform propsParent;
    [SerializeField] UnlockableObject[] unlockableObjects;

    void OnEnable()
    {
        if (unlockableObjects == null || unlockableObjects.Length <= 0)
        {
            // The search runs only when the list is empty, and its result is kept for later
            // enables.
            unlockableObjects = propsParent.GetComponentsInChildren<UnlockableObject>(true);
        }

        foreach(var upgradableObject in unlockableObjects)
        {
            upgradableObject.CheckPresenceInScene();
        }
    }
}
