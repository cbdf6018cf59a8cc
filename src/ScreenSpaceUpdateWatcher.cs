/*
 * Keeps a non-exclusive-fullscreen window at a fixed wide aspect after resizes. Each change
 * restarts a short frame countdown, and the correction runs once it ends.
 */
using UnityEngine;

public class ScreenSpaceUpdateWatcher : MonoBehaviour
{
    public int frameCountdownDuration = 5;
    private int frameCountdown;
    public int resetFrameCountdown;
    private bool firstTime = true;

    private void Awake()
    {
    }

    void OnRectTransformDimensionsChange() //NOTE: Set Automatically on changes made to viewport
    {
        if (Screen.fullScreenMode != FullScreenMode.ExclusiveFullScreen)
        {
            // The first dimension change is ignored.
            if (firstTime) //NOTE: On first Check
            {
                firstTime = false;
                return;
            }

            frameCountdown = frameCountdownDuration;
        }
    }

    private void Update()
    {
        if (frameCountdown > 0)
        {
            frameCountdown--;
            // For example, a 1000×500 window is raised to a height of 540 and a width of 540 ×
            // 1.77 = 955.8, then floored to 955×540. The window is then moved back to where it
            // was.
            if (frameCountdown == 0 && Screen.fullScreenMode != FullScreenMode.ExclusiveFullScreen)
            {
                Vector2Int initPos = Screen.mainWindowPosition;
                DisplayInfo initWindowRes = Screen.mainWindowDisplayInfo;
                Vector2 screenRes = new Vector2(Screen.width, Screen.height);

                if (screenRes.y < 540)
                {
                    screenRes.y = 540;
                }
                screenRes.x = screenRes.y * 1.77f;

                //NOTE: Ensures Resolution is the same
                Screen.SetResolution(Mathf.FloorToInt(screenRes.x), Mathf.FloorToInt(screenRes.y), Screen.fullScreenMode);
                Screen.MoveMainWindowTo(ref initWindowRes, initPos);
            }
        }
    }
}
