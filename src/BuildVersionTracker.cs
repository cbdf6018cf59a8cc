/*
 * Draws the application version in the screen's bottom-right corner while the pause menu is open
 * and settled. The canvas group alpha acts as an on/off switch, and Dialogue System Lua scripts
 * can flip it through the registered ActivateUI function.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PixelCrushers.DialogueSystem;

public class BuildVersionTracker : MonoBehaviour
{

    private CanvasGroup canvas;
    private readonly string buildLabel = "Development Build ";
    private string buildVersion;
    [SerializeField]
    private Vector2 buildLabelSize;
    [SerializeField]
    private GUIStyle style;

    private void OnEnable()
    {
        canvas = GetComponent<CanvasGroup>();
        // The lambda only serves to capture ActivateUI's MethodInfo; the false argument is never
        // passed.
        Lua.RegisterFunction("ActivateUI", this, SymbolExtensions.GetMethodInfo(() => ActivateUI(false)));
    }

    private void OnDisable()
    {
        Lua.UnregisterFunction("ActivateUI");
    }

    public void ActivateUI(bool activate)
    {
        canvas.alpha = activate ? 1 : 0;
    }

    void OnGUI()
    {
        // The label is drawn only while alpha exceeds 0.5, the pause menu is active in the
        // hierarchy and not animating.
        if (canvas != null && canvas.alpha > 0.5f && UIManager.Instance != null && UIManager.Instance.PauseMenu.gameObject.activeInHierarchy && !UIManager.Instance.PauseMenu.InAnimation())
        {
           string versionLabel ="<b>"+Application.version+"</b>";//the version of the build
            // The rectangle sits buildLabelSize from the bottom edge and 10 pixels in from the
            // right.
            GUI.Label(new Rect(Screen.width - (buildLabelSize.x + 10), Screen.height - buildLabelSize.y, buildLabelSize.x, buildLabelSize.y), versionLabel, style);
        }
    }

}
