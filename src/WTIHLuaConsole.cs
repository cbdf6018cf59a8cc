/*
 * Shows the Lua console only in debug mode and disables game input while it is open; outside debug
 * mode, visibility is never changed.
 */
using PixelCrushers.DialogueSystem;

public class WTIHLuaConsole : LuaConsole
{
    public static bool IsVisible = false;
    protected override void SetVisible(bool newValue)
    {
        if (!GameManager.Instance.DebugMode)
        {
            return;
        }
        if (newValue)
        {
            IsVisible = true; 
            GameManager.Instance.InputHandler.DeactivateInput();
        }
        else
        {
            // Input comes back at once, but IsVisible stays true for another 0.25 seconds.
            Invoke(nameof(SetToHidden), 0.25f);
            GameManager.Instance.InputHandler.ActivateInput();
        }
        base.SetVisible(newValue);
    }

    private void SetToHidden()
    {
        IsVisible = false;
    }
}
