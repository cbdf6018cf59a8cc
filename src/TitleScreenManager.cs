/*
 * Runs the title cutscene and lets the player hold the main interact input to move on. Start
 * creates the music instance, and one second later StartCutscene fades in, plays the timeline and
 * starts the music. Once AllowContinue fades the canvas in, pressing fills the progress image over
 * timeToContinue and releasing drains it. A full fill stops the timeline, changes scene and stops
 * the music.
 */
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TitleScreenManager : MonoBehaviour
{
    [SerializeField] private float timeToFade = 1f;
    [SerializeField] private float timeToContinue = 2f;
    
    [SerializeField] private PlayableDirector playableDirector;
    [SerializeField] private SceneChange changeScene;
    [SerializeField] private AnimationCommands animationCommands;

    [SerializeField] private EventReference cutsceneMusicSFX;
    
    [Space]
    [SerializeField] private CanvasGroup canvas;

    [Space]
    [SerializeField] private Image progress;

    private Sequence continueConfirm;

    private FMOD.Studio.EventInstance musicInstance;

    private void OnMainInteract(InputValue value)
    {
        //This is to not allow this to be interacted with from static real time scene
        if (Keyboard.current.altKey.isPressed || Keyboard.current.ctrlKey.isPressed)
        {
            return;
        }

        // Input does nothing until the canvas fade has passed 0.75 alpha.
        if (canvas.alpha <= 0.75f)
        {
            return;
        }

        Continue(value.isPressed);
    }

    private void OnDestroy()
    {
        StopMusic();
    }

    private void Continue(bool start)
    {
        // Killing the running sequence lets a release reverse a fill partway through. For example,
        // releasing at 0.6 tweens the fill back to 0 over the whole timeToContinue, and no scene
        // change follows.
        continueConfirm?.Kill();
        continueConfirm = DOTween.Sequence();
        continueConfirm.Append(progress.DOFillAmount(start ? 1: 0, timeToContinue));
        if (start)
        {
            continueConfirm.OnComplete(() =>
            {
                playableDirector.Stop();
                
                changeScene.ChangeScene();
                
                StopMusic();
            });
        }
    }
    
    public void AllowContinue()
    {
        canvas.DOFade(1, timeToFade);
    }

    private void Start()
    {
        musicInstance = RuntimeManager.CreateInstance(cutsceneMusicSFX);
        
        //Delay for the cutscene so there's a bit of buffer after the fade from black
        Invoke(nameof(StartCutscene),1f);
    }

    private void StartCutscene()
    {
        animationCommands.FadeScreen(false);
        
        playableDirector.Play();
        
        musicInstance.start();
    }

    private void StopMusic()
    {
        if (!musicInstance.isValid())
        {
            return;
        }
        
        musicInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        musicInstance.release();
    }
}
