/*
 * Runs the pass-out sequence from static code, using GameManager to host the coroutines. PassOut
 * sets PassingOut, plays a jingle and picks one of three coroutines: one for a scene whose name
 * contains Player, one for the world map when MapManager exists, and one for any other scene. Each
 * coroutine blocks the player, fades to black over two seconds, advances the day, sets a random
 * time and opens the daily recap. LoadWakeUpScene either applies the penalty in place or reloads
 * the saved scene and waits for its save data. ApplyPenalty then restores energy, fades back in,
 * clears the flags and charges coins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine.PostFX;
using FMODUnity;
using PixelCrushers.QuestMachine;
using static SceneHandler;
using DG.Tweening;

public class PassOutSystem : MonoBehaviour
{
    /// <summary>
    /// Stays true from PassOut until ApplyPenalty has faded back in.
    /// </summary>
    public static bool PassingOut = false;

    public static void PassOut()
    {
        PassingOut = true;

        // Play an FMOD jingle
        string jingleToPlay = MapManager.Instance ? mapJingle : sceneJingle;
        RuntimeManager.PlayOneShot(jingleToPlay);
        if (MapManager.Instance)
        {
            RuntimeManager.PlayOneShot("event:/Actions/World Map/World Map Passing Out");
        }


        // Different coroutine depending on if we're in a scene or world map or player scene
        if (SceneHandler.GetCurrentScene().name.Contains("Player"))
        {
            GameManager.Instance.StartCoroutine(PassOutFromPlayerScene());
        }
        else
        {
            GameManager.Instance.StartCoroutine(MapManager.Instance ? PassOutFromWorldMap() : PassOutFromInScene());          
        }
    }

    private static readonly string sceneJingle = "event:/Music/Passing Out Jingle/Passing Out Jingle";
    private static readonly string mapJingle = "event:/Music/Passing Out Jingle/World Map Passing Out Jingle";

    static IEnumerator PassOutFromWorldMap()
    {
        PlayerPawn.Instance.State = CharacterController2D.State.BLOCKED;
        PlayerPawn.Instance.ResetPlayerInput();
        // Pending move and warning tweens are killed and one frame passes before the pawn returns
        // to the last safe location.
        PlayerPawn.Instance.CurrentMove?.Kill();
        PlayerPawn.Instance.CurrentWarning?.Kill();
        yield return null;
        PlayerPawn.Instance.PlayVerticalAnimation(false, PlayerPawn.Instance.CurrentPosition);
        PlayerPawn.Instance.CurrentPosition = PlayerCampManager.LastSafeMapLocation;

        // If quest is in progress, place player somewhere within path to Ritual site
        if (QuestMachine.GetQuestState("SurviveSorrowValley") == QuestState.Active &&
            QuestMachine.GetQuestNodeState("SurviveSorrowValley", "Take Boat Home") != QuestNodeState.True)
        {
            // They haven't explored much, place them at the start of the path
            if (PlayerPawn.Instance.CurrentPosition == Vector3Int.zero)
            {
                // A zero position counts as unexplored, so both the pawn and the safe location
                // jump to the maze start.
                PlayerPawn.Instance.CurrentPosition = PlayerCampManager.LastSafeMapLocation = SorrowValleyCampManager.RitualStartPosMaze;
            }

            SorrowValleyCampManager.LastSorrowValleyCampEntrance = PlayerCampManager.LastSafeMapLocation;
        }


        yield return new WaitForSeconds(0.5f);

        // loadingFrom stays PASSOUT until ApplyPenalty resets it to DEFAULT.
        loadingFrom = LoadingFrom.PASSOUT;
        CameraManager.Instance.FadeBlack(true, 2);
        yield return new WaitForSeconds(2);

        GameManager.Instance.IncreaseDaysCount();

        // The wake-up hour is a random float from 6 to 16. The Player scene uses 6 to 23.9
        // instead.
        TimeManager.Instance.SetTimeOfDay(Random.Range(6f, 16f));

        UIManager.Instance.DailyRecap.OpenUI();
    }

    static IEnumerator PassOutFromInScene()
    {
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
        PlayerController.Instance.Animator.SetTrigger("PassOut");
        loadingFrom = LoadingFrom.PASSOUT;

        // The state length is read after the frame in which the trigger was set, and a quarter
        // second is added.
        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(PlayerController.Instance.Animator.GetCurrentAnimatorStateInfo(0).length + 0.25f);

        CameraManager.Instance.FadeBlack(true, 2);
        yield return new WaitForSeconds(2);

        GameManager.Instance.IncreaseDaysCount();

        TimeManager.Instance.SetTimeOfDay(Random.Range(6f, 16f));

        UIManager.Instance.DailyRecap.OpenUI();
    }

    static IEnumerator PassOutFromPlayerScene()
    {
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
        PlayerController.Instance.Animator.SetTrigger("PassOut");
        loadingFrom = LoadingFrom.PASSOUT;

        yield return new WaitForEndOfFrame();

        PlayerController.Instance.Animator.SetBool("IsSleeping", true);

        yield return new WaitForSeconds(PlayerController.Instance.Animator.GetCurrentAnimatorStateInfo(0).length + 0.25f);

        CameraManager.Instance.FadeBlack(true, 2);
        yield return new WaitForSeconds(2);

        // The sleeping pose is forced while the screen is black.
        PlayerController.Instance.Animator.Play("SLEEP ON FLOOR");

        GameManager.Instance.IncreaseDaysCount();

        TimeManager.Instance.SetTimeOfDay(Random.Range(6, 23.9f));

        UIManager.Instance.DailyRecap.OpenUI();
    }

    public static void LoadWakeUpScene()
    {
        // In a Player scene the penalty runs in place and the music restarts. Elsewhere the saved
        // scene is loaded and the penalty waits for its save data.
        if (SceneHandler.GetCurrentScene().name.Contains("Player"))
        {
            GameManager.Instance.StartCoroutine(ApplyPenalty());
            MusicAndAmbiancePlayer.Instance.PlayMusicAndAmbiance(true);
        }
        else
        {
            // The handler is subscribed before loading so it catches the apply that follows.
            // OnFinishedPassOut removes itself so that it fires only once.
            PixelCrushers.SaveSystem.saveDataApplied += OnFinishedPassOut;
            SceneHandler.Load(GameManager.GetSceneToSave());
        }
    }

    private static void OnFinishedPassOut()
    {
        PixelCrushers.SaveSystem.saveDataApplied -= OnFinishedPassOut;
        GameManager.Instance.StartCoroutine(ApplyPenalty());
    }

    static IEnumerator ApplyPenalty()
    {
        CameraManager.Instance.FadeBlack(true, 0f);
        GameManager.Instance.PlayerStats.SetEnergyPercentage(1f, false);
        // Real-time waits keep the fade timing independent of Time.timeScale.
        yield return new WaitForSecondsRealtime(1);

        CameraManager.Instance.FadeBlack(false, 2);
        yield return new WaitForSecondsRealtime(2);

        PlayerController.Instance.Animator.SetBool("IsSleeping", false);
        PassingOut = false;
        loadingFrom = LoadingFrom.DEFAULT;

        // The penalty is ten percent of the coins, rounded and capped at 50. So 237 coins cost 24,
        // 800 coins cost 50, and 4 coins round to 0, so nothing is charged.
        int penalty = Mathf.Clamp(Mathf.RoundToInt(GameManager.Instance.PlayerInventory.CoinAmount * 0.1f), 0, 50);

        if (penalty > 0)
        {
            GameManager.Instance.PlayerInventory.ChangeCoinAmount(-penalty, true);
        }
    }
}
