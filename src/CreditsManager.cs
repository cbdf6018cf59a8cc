/*
 * Runs the end-game credits once save data is applied, or at once in the editor. It fades in from
 * black, shows a localized dedication, cross-fades to the credits view through a DOTween sequence,
 * and then scrolls the content every frame until it reaches the end. While the main interact input
 * is held, Time.timeScale is 4. When scrolling finishes, a second sequence fades the credits out
 * and stops the ending music. A coroutine then saves the game and loads the village scene,
 * choosing the good or bad ending route from a quest node state.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using PixelCrushers.DialogueSystem;
using PixelCrushers;
using PixelCrushers.QuestMachine;
using FMODUnity;
using FMOD.Studio;

public class CreditsManager : MonoBehaviour
{
    /// <summary>
    /// Shared by the static start and stop methods, so the music can outlive any one credits
    /// component; StopEndingMusic checks isValid before touching it.
    /// </summary>
    public static EventInstance EndingMusicInstance;

    [SerializeField] TextMeshProUGUI dedicationText;
    [SerializeField] CanvasGroup creditMention, creditScrollView;
    [SerializeField] ScrollRect creditsContent;
    /// <summary>
    /// Content units per second added to the local y, scaled by Time.deltaTime, so holding interact
    /// also quadruples the scroll rate.
    /// </summary>
    [SerializeField] float scrollingSpeed;

    [Header("Timings")]
    [SerializeField] float timeOfInitialFade;
    [SerializeField] float durationOfMention, timeToFadeMention, timeToFadeLogo;
    [SerializeField] float durationOfLogo, timeAfterScrollEnded, timeToFadeAway;

    /// <summary>
    /// startScrolling becomes true only when the intro sequence completes; endCredits stops
    /// scrolling and the speed-up once the outro starts.
    /// </summary>
    bool endCredits, startScrolling;

    float elapsedTime;
    /// <summary>
    /// Starts null, so the first Update always refreshes the dedication text.
    /// </summary>
    string lastLanguageChecked;

    Sequence creditAnimation;

    //Cutscene 4 - End game
    public void Start() 
    {
        // Init runs on every applied save; in the editor it also runs immediately without waiting
        // for one.
        SaveSystem.saveDataApplied += Init;
        if (Application.isEditor) Init();
    }

    private void OnDisable() =>
        SaveSystem.saveDataApplied -= Init;

    void Init()
    {
        // Kills any earlier timeline so repeated Init calls don't run two sequences at once.
        creditAnimation?.Kill();
        CameraManager.Instance.FadeBlack(false, timeOfInitialFade);
        UIManager.Instance.ToggleOnScreenUI(false);

        creditMention.alpha = 1;
        creditScrollView.alpha = 0;

        // Puts the content back at y 0 so scrolling starts from the top.
        creditsContent.content.localPosition =
            new Vector3(creditsContent.content.localPosition.x, 0, creditsContent.content.localPosition.z);

        startScrolling = false;

        dedicationText.text = DialogueManager.GetLocalizedText("Credits_Mention_Text");

        // With timeOfInitialFade 2 and durationOfMention 5, the mention stays fully visible until
        // 8 s. It then fades out, the credits fade in, and after durationOfLogo scrolling begins.
        // DOTween's default timing is scaled, so holding interact speeds this up too.
        creditAnimation = DOTween.Sequence()
            .AppendInterval(timeOfInitialFade + durationOfMention + 1f)
            .Append(creditMention.DOFade(0, timeToFadeMention))
            .Append(creditScrollView.DOFade(1, timeToFadeLogo))
            .AppendInterval(durationOfLogo)
            .OnComplete(() => {
                startScrolling = true;
            });

        endCredits = false;
    }

    void Update() 
    {
        // The language is checked every frame, so the dedication follows a language change even
        // mid-credits.
        if (lastLanguageChecked != Localization.Language)
        {
            lastLanguageChecked = Localization.Language;
            dedicationText.text = DialogueManager.GetLocalizedText("Credits_Mention_Text");
        }

        if (!startScrolling || endCredits)
            return;

        creditsContent.content.transform.localPosition =
            new Vector3(creditsContent.content.transform.localPosition.x,
                creditsContent.content.transform.localPosition.y + (Time.deltaTime * scrollingSpeed),
                creditsContent.content.transform.localPosition.z);

        // The end is the content height minus half the camera's pixel height; for example, 5000
        // and 1080 give 4460.
        var end = creditsContent.content.sizeDelta.y - Camera.main.scaledPixelHeight / 2f;
        if (!endCredits && creditsContent.content.transform.localPosition.y >= end) EndCredits();
    }

    /// <summary>
    /// Pressed gives speed 4 and released gives 1. The call is ignored once credits end, so the
    /// reset in EndCredits holds.
    /// </summary>
    void OnMainInteract(InputValue value)
    {
        if (endCredits) return;
        Time.timeScale = value.isPressed ? 4 : 1;
    }

    void EndCredits()
    {
        endCredits = true;
        // Restores normal speed so the outro fade and the scaled WaitForSeconds in ExitingCredits
        // aren't run at 4x.
        Time.timeScale = 1;

        creditAnimation?.Kill();
        creditAnimation = DOTween.Sequence()
            .AppendInterval(timeAfterScrollEnded)
            .Append(creditScrollView.DOFade(0, timeToFadeAway))
            .OnComplete(() =>
            {
                // Started on GameManager, so the coroutine's lifetime is tied to that object
                // rather than to this component.
                GameManager.Instance.StartCoroutine(ExitingCredits());
            }
        );
        StopEndingMusic();
    }

    IEnumerator ExitingCredits()
    {
        CameraManager.Instance.FadeScreen(2);
        yield return new WaitForSeconds(2);

        CameraManager.Instance.SavingFeedback.gameObject.SetActive(true);
        yield return new WaitForSecondsRealtime(.5f);

        // The saving indicator stays visible while the player tile is set to the origin, info is
        // recorded and the current slot is saved.
        MapCacheManipulation.ChangePlayerTile(Vector3Int.zero, true);
        GameManager.Instance.RecordGameInfo();
        SaveSystem.SaveToSlot(GameManager.Instance.currentSaveSlot);

        yield return new WaitForSecondsRealtime(.5f);
        CameraManager.Instance.SavingFeedback.gameObject.SetActive(false);
        yield return new WaitForSecondsRealtime(.5f);
        CameraManager.Instance.FadeScreen(0.5f);

        // Only a True state of this quest node leads to the good ending scene; any other state
        // leads to the bad one.
        SceneHandler.loadingFrom = QuestMachine.GetQuestNodeState("MinersChallenge", "Stay Hidden", null) 
            == QuestNodeState.True ? SceneHandler.LoadingFrom.EndGameGoodScene : SceneHandler.LoadingFrom.EndGameBadScene;
        SceneHandler.Load(SceneHandler.Scene.PlayerVillage.ToString());
    }

    public static void StartEndingMusic(bool good)
    {
        EndingMusicInstance = RuntimeManager
            .CreateInstance(good
                ? "event:/Music/Endings/Good Ending Music"
                : "event:/Music/Endings/Bad Ending Music");
        EndingMusicInstance.start();
    }

    public static void StopEndingMusic()
    {
        // Skips stop and release when StartEndingMusic has never created an instance.
        if (!EndingMusicInstance.isValid())
            return;

        // Stops with FMOD's fade-out and then releases the instance so FMOD can free it once it
        // has stopped.
        EndingMusicInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        EndingMusicInstance.release();
    }
}
