// Stand-in hook: clears the Pixel Crushers save system and message system between tests.
namespace UnityEngine
{
    public static partial class StandIn
    {
        static partial void ResetSaveSystem()
        {
            PixelCrushers.SaveSystem.Reset();
            PixelCrushers.MessageSystem.Reset();
            PixelCrushers.InputDeviceManager.Reset();
            PixelCrushers.UILocalizationManager.Reset();
            PixelCrushers.UIPanel.monitorSelection = true;
            PixelCrushers.UIButtonKeyTrigger.monitorInput = true;
        }
    }
}
