/*
 * On start, moves the main window to the first display in the layout. It centres the window unless
 * it is in exclusive fullscreen, where the resolution is instead clamped to fit the display.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class MainWindowSnap : MonoBehaviour
{
    async Task MoveWindowTask(int index)
    {
        List<DisplayInfo> displays = new List<DisplayInfo>();
        Screen.GetDisplayLayout(displays);
        // An index past the display count leaves the window where it is.
        if (index < displays.Count)
        {
            var display = displays[index];
            var moveDelta = new Vector2Int(0, 0);
            if (Screen.fullScreenMode != FullScreenMode.ExclusiveFullScreen)
            {
                // Outside exclusive fullscreen the offset centres the window, so a 1280x720 window
                // on a 1920x1080 display moves by (320, 180).
                moveDelta.x += (display.width - Screen.width) / 2;
                moveDelta.y += (display.height - Screen.height) / 2;
            }
            else if (Screen.width > display.width || Screen.height > display.height)
                Screen.SetResolution(display.width, display.height, Screen.fullScreenMode);

            // MoveMainWindowTo reports through an AsyncOperation, and the task yields each frame
            // until its progress reaches 1.
            AsyncOperation settingWindowPosition = Screen.MoveMainWindowTo(ref display, moveDelta);

            while (settingWindowPosition.progress < 1f)
                await Task.Yield();
        }
        else
            await Task.CompletedTask;
    }

    /// <summary>
    /// async void lets Start fire the move without awaiting it.
    /// </summary>
    async void MoveWindowAsync(int index) => await MoveWindowTask(index);

    void Start() =>
        MoveWindowAsync(0);
}
