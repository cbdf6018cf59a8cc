/*
 * Static hub for moving between scenes through the Pixel Crushers save system. Load subscribes a
 * handler, broadcasts a leaving message, hides alerts and UI, blocks the player, kills all tweens,
 * turns input off and starts the save system's scene load. When save data is applied,
 * OnSaveDataApplied reverses these steps and restores the last control scheme. It then starts a
 * coroutine that turns input back on once the player is in the NORMAL state. loadingFrom carries
 * how the next scene is entered and is read by scene managers such as the camp.
 */
using DG.Tweening;
using PixelCrushers;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using static UnityEngine.SceneManagement.SceneManager;

public static class SceneHandler
{
    public static int FramesSinceLoad;

    private static System.Action onLoaderCallback;
    private static AsyncOperation loadingAsyncOperation;
    public static LoadingFrom loadingFrom;

    public static string LastControlScheme;
    public static InputDevice LastDeviceUsed;
    public enum Scene
    {
        PlayerCamp,
        PlayerVillage,
        StartMenu,
        WorldMap,
        Intro_Harbor,
        Intro_Ship,
        Intro_TitleScreen,
        LumberjacksVillage,
        Zone1_AbandonedMine,
        Zone1_AbandonedMine_Dungeon,
        Zone1_Bridge,
        Zone1_OldForgeRuins,
        Zone1_OxCamp,
        Zone1_RatLair,
        Zone2_LostChicken,
        Zone2_Scythe,
        Zone2_TootsCabin_Dungeon,
        MinersVillage_BaseCamp,
        Zone3_CampfireInstruments,
        Zone3_OxLover,
        Zone3_SneakyKyle,
        Zone3_SteelCave_Dungeon,
        Zone3_Windmill,
        HuntersVillage,
        Zone4_BeetFarm,
        Zone4_MonsterCave_Dungeon,
        AlchemistsVillage,
        Zone5_Ritual,
        Zone5_RuinedTower,
        Zone6_SorrowValleyCamp,
        ShipwrightsVillage,
        Zone7_Lighthouse,
        Zone7_SneakyLair,
        MinersVillage,
        Zone9_DragonMountain_Dungeon,
        Zone9_RidgeCrossing,
        Zone9_YetiHouse
    }

    public enum MilestoneScene
    {
        CraftingTestScene,
        CombatTestScene
    }

    public enum LoadingFrom
    {
        DEFAULT,
        NEWGAME,
        LOADGAME,
        PASSOUT,
        CLIFFHANGER,
        OTHER,
        EndGameGoodScene,
        EndGameBadScene,
        RustedMinerLair,
        DragonLair
    }


    public static AsyncOperation Load(string scene)
    {
        // Subscribed before the load starts; the handler removes itself, so each Load call is
        // paired with one callback.
        SaveSystem.saveDataApplied += OnSaveDataApplied;
        PixelCrushers.MessageSystem.SendMessage(GameManager.Instance, "Leaving Scene", GetCurrentScene().name);

        WorldUIManager.Instance.AllowAlerts = false;
        SaveSystem.LoadScene(scene);

        if (UIManager.Instance != null)
        {
            UIManager.Instance.ToggleOnScreenUI(on: false, partial: false);
        }

        if (GameManager.Instance.InputHandler != null)
        {
            LastControlScheme = GameManager.Instance.InputHandler.currentControlScheme;
        }

        if (PlayerPawn.Instance != null)
        {
            PlayerPawn.Instance.State = CharacterController2D.State.BLOCKED;
            // Kills the pawn's current move tween if there is one; DOTween.KillAll below then
            // kills every remaining tween.
            PlayerPawn.Instance.CurrentMove?.Kill();
        }
        else if (PlayerController.Instance != null)
        {
            PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
        }

        DOTween.KillAll();
        // Input stays off until ReactivateInputAfterUnlock turns it back on after the next scene's
        // save data is applied.
        GameManager.Instance.InputHandler.DeactivateInput();

        return SaveSystem.currentAsyncOperation;
    }

    private static void OnSaveDataApplied()
    {
        FramesSinceLoad = 0;
        PixelCrushers.MessageSystem.SendMessage(GameManager.Instance, "Entered Scene", GetCurrentScene().name);
        // ResetLoadingFrom runs 0.25 s later on GameManager, invoked by name.
        GameManager.Instance.Invoke("ResetLoadingFrom", 0.25f);

        WorldUIManager.Instance.AllowAlerts = true;

        if (UIManager.Instance != null)
        {
            // The on-screen UI comes back unless a timeline cutscene is running or the active
            // scene's name contains StartMenu.
            if (!OnPlayableDirectorEvents.InTimelineCutscene && !GetCurrentScene().name.Contains("StartMenu"))
            {
                UIManager.Instance.ToggleOnScreenUI(on: true, partial: false);
            }
        }

        if (GameManager.Instance.InputHandler != null)
        {
            //This is a hack for the auto tarnslating between controllers
            InputDevice deviceToSwitch = LastControlScheme.Contains("Keyboard") ? Keyboard.current : Gamepad.current;
            // LastControlScheme was saved in Load; a name containing Keyboard selects the current
            // keyboard, and any other name selects the current gamepad.
            GameManager.Instance.InputHandler.SwitchCurrentControlScheme(deviceToSwitch);
        }

        BlacksmithManager.StartNextSmelting();

        GameManager.Instance.StartCoroutine(ReactivateInputAfterUnlock());
        // The handler unsubscribes itself, so it runs once per Load.
        SaveSystem.saveDataApplied -= OnSaveDataApplied;
    }

    /// <summary>
    /// Waits for whichever player object exists to reach NORMAL; if neither exists, input is turned
    /// back on immediately.
    /// </summary>
    static IEnumerator ReactivateInputAfterUnlock()
    {
        if (PlayerPawn.Instance != null)
        {
            yield return new WaitUntil(() => PlayerPawn.Instance.State == CharacterController2D.State.NORMAL);
        }
        else if (PlayerController.Instance != null)
        {
            yield return new WaitUntil(() => PlayerController.Instance.CharacterState == CharacterController2D.State.NORMAL);
        }
        GameManager.Instance.InputHandler.ActivateInput();
    }

    public static IEnumerator SetToLastControlScheme()
    {
        yield return new WaitForSeconds(0.1f);
        // After a 0.1 s delay, looks up an input device using the stored control scheme name as
        // the device name.
        InputDevice deviceToSwitch = InputSystem.GetDevice(LastControlScheme);
        GameManager.Instance.InputHandler.SwitchCurrentControlScheme(deviceToSwitch);
    }

    public static UnityEngine.SceneManagement.Scene GetCurrentScene()
    {
        return GetActiveScene();
    }

    // Sets current scene being loaded from.
    public static void SetLoadingFrom(string state)
    {
        // Matching ignores case, so "PassOut" maps to PASSOUT. Any other string, including
        // "cliffhanger", falls back to DEFAULT.
        switch (state.ToLower())
        {
            case "newgame":
                loadingFrom = LoadingFrom.NEWGAME;
                break;

            case "loadgame":
                loadingFrom = LoadingFrom.LOADGAME;
                break;

            case "passout":
                loadingFrom = LoadingFrom.PASSOUT;
                break;

            default:
                loadingFrom = LoadingFrom.DEFAULT;
                break;
        }
    }

    public class LoadingMonoBehavior : MonoBehaviour
    {

    }
}
