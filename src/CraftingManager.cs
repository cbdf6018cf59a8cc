/*
 * Holds the active crafting station window and the fire reveal panel, and toggles a shared black
 * backdrop image.
 */
using UnityEngine;
using UnityEngine.UI;

public class CraftingManager : MonoBehaviour {
    public CraftingStationUI ActiveStationUI;

    public FireRevealUI FireReveal;

    [SerializeField] private Image blackBackground;

    public void EnableBlackBackground(bool shouldEnable) {
        blackBackground.enabled = shouldEnable;
    }
}
