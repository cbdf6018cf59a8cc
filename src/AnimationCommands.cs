/*
 * Lets animation events fade the screen and start or stop one FMOD music instance. The music is
 * stopped with fade-out and released whenever the component is disabled.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class AnimationCommands : MonoBehaviour
{
    [SerializeField] private float fadeSpeed = 1f;

    private EventInstance musicInstance;

    private void OnDisable()
    {
        StopMusic();
    }

    public void FadeScreen(bool fade)
    {
        CameraManager.Instance.StopLevelLoader();

        if (CameraManager.Instance != null) CameraManager.Instance.FadeBlack(fade, fadeSpeed);

        UIManager.Instance.ToggleOnScreenUI(false);
    }

    public void StartMusic(string path)
    {
        // A second StartMusic call stops and releases the earlier instance before replacing the
        // stored handle.
        StopMusic();
        musicInstance = RuntimeManager.CreateInstance(path);
        musicInstance.start();
    }

    public void StopMusic()
    {
        // Without a live instance, either never started or already released, there is nothing to
        // stop.
        if (!musicInstance.isValid()) return;

        musicInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        musicInstance.release();
    }
}
