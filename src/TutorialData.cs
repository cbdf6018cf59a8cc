/*
 * Serializable tutorial progress: five first-use flags and the names of discovered tutorials.
 */
using UnityEngine;

[System.Serializable]
public class TutorialData
{
    public bool HasUsedSmelter; // 0
    public bool HasUsedAnvil; // 1
    public bool HasUsedGrindstone; // 2
    public bool HasUsedAssembly; // 3
    public bool HasOpenedInventory; // 4

    public string[] TutorialsDiscovered;
}
