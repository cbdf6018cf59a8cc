/*
 * Sets up the player's camp once save data is applied. It picks the camp biome, shows only the
 * matching biome scenery, passes the biome to FMOD, and sets the tent look and the upgrades. How
 * the player arrives depends on SceneHandler.loadingFrom. A loaded game puts the player asleep in
 * bed, a pass-out drops them on the floor at a random hour, and anything else plays the normal
 * entrance timeline. loadingFrom then goes back to DEFAULT, and the chosen biome is written to
 * GameManager when the scene is destroyed.
 */
using Cinemachine;
using Elendow.SpritedowAnimator;
using FMODUnity;
using PixelCrushers;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

public class PlayerCampManager : WTIHSceneManager
{
    public static Vector3Int LastSafeMapLocation;

    [Header("Camp Stuff")]
    [SerializeField] Transform biomesParent;
    [Space]
    [SerializeField] SpriteAnimator campTent;
    [SerializeField] AIUsable campBed;
    [Space]
    [SerializeField] PlayableDirector normalEntrance;
    [SerializeField] PlayableDirector passOutEntrance;
    [Space]
    [SerializeField] GameObject secondChest;
    [SerializeField] GameObject mailbox;
    [SerializeField] GameObject metalBird;

    string currentBiome;

    protected override void LoadSceneState()
    {
        base.LoadSceneState();

        // The player is blocked before any arrival path runs; the pass-out path blocks again, and
        // no path here switches the state back.
        PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);

        SetCampBiome();

        switch (SceneHandler.loadingFrom)
        {
            case SceneHandler.LoadingFrom.LOADGAME:
                PlaceInBed();
                GameManager.Instance.PlayerStats.SetEnergyPercentage(1);
                UIManager.Instance.ToggleOnScreenUI(true, false);
                // WakeUpPlayer runs 0.5 s later, after PutPlayerToSleep (0.1 s after PlaceInBed)
                // has already set the sleep flags.
                Invoke("WakeUpPlayer", 0.5f);
                break;

            case SceneHandler.LoadingFrom.PASSOUT:
                // Integer Random.Range excludes the upper bound, so the hour falls between 9 and
                // 19.
                TimeManager.Instance.SetTimeOfDay(UnityEngine.Random.Range(9, 20));

                PlayerController.Instance.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
                // Only x is moved, to 4.625; y and z stay where they were.
                PlayerController.Instance.transform.position = new Vector3(4.625f, PlayerController.Instance.transform.position.y, PlayerController.Instance.transform.position.z);
                PlayerController.Instance.Animator.Play("SLEEP ON FLOOR");
                PlayerController.Instance.Animator.SetBool("IsSleeping", true);
                
                if (passOutEntrance != null)
                {
                    passOutEntrance.Play();
                    FMODUnity.RuntimeManager.PlayOneShot("event:/Actions/Wagon Leaving");
                }
                
                Invoke("WakeUpPlayer", 2.5f);
                break;

            default:
                normalEntrance.Play();
                break;
        }

        // The reset comes after the switch, so a later load without a new SetLoadingFrom call
        // takes the default path.
        SceneHandler.loadingFrom = SceneHandler.LoadingFrom.DEFAULT;
    }

    protected virtual void SetCampBiome()
    {
        // Falls back to the saved LastCampBiome when there is no tile data or no tile recorded
        // before camp; otherwise the biome comes from that tile.
        bool useLastBiome = MapManager.TilesData == null || MapManager.TilesData.Count == 0 || MapManager.TileBeforeCamp == null;
        currentBiome = useLastBiome ? GameManager.Instance.LastCampBiome : MapManager.TilesData[MapManager.TileBeforeCamp].tileBiome.ToString();
        // A null or empty result defaults to FOREST.
        if (string.IsNullOrEmpty(currentBiome)) { currentBiome = "FOREST"; }
        foreach (Transform biome in biomesParent)
        {
            // Matching is by substring of the child's name, so a child named "Camp_FOREST" is
            // shown when currentBiome is FOREST.
            biome.gameObject.SetActive(biome.name.Contains(currentBiome));
        }

        // The same biome string becomes the label of the FMOD global parameter CampBiomes.
        RuntimeManager.StudioSystem.setParameterByNameWithLabel("CampBiomes", currentBiome);

        SetTent();
        SetCampUpgrades();
        // The subscription re-runs SetTent when the cart changes, and OnDestroy removes it.
        CartUpgradeUI.OnCartUpdated += SetTent;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The base runs first, unsubscribing LoadSceneState, and then the biome is stored for the
        // next visit.
        GameManager.Instance.LastCampBiome = currentBiome;
        CartUpgradeUI.OnCartUpdated -= SetTent;
    }

    void PlaceInBed()
    {
        // Uses the bed's x with a fixed y of -0.15 and z of 0. Vertical gravity stays off until
        // WakeUpPlayer turns it back on.
        PlayerController.Instance.transform.position = new Vector3(campBed.Position.transform.position.x, -0.15f, 0);
        PlayerController.Instance.transform.rotation = Quaternion.identity;
        PlayerController.Instance.DisableVerticalGravity();
        Invoke("PutPlayerToSleep", 0.1f);
    }

    void PutPlayerToSleep()
    {
        PlayerController.Instance.Animator.SetBool("IsSleeping", true);
        PlayerController.Instance.Animator.SetTrigger("InstantSleep");
    }

    void WakeUpPlayer()
    {
        PlayerController.Instance.Animator.SetBool("IsSleeping", false);
        PlayerController.Instance.ReactivateVerticalGravity();
    }

    private void SetTent()
    {
        bool improved = PlayerPawn.CheckCart("Improved_Gear");
        campTent.Play(improved ? "PLAYER_CAMP_TENT_IDLE_IMPROVED" : "PLAYER_CAMP_TENT_IDLE");
    }

    private void SetCampUpgrades()
    {
        int level = PlayerVillageManager.GetOxHouseLevel();
        // Upgrades build up by ox house level: 2 shows the second chest, 3 adds the mailbox and 4
        // adds the metal bird. Level 1 or lower shows none of them.
        secondChest.SetActive(level >= 2);
        mailbox.SetActive(level >= 3);
        metalBird.SetActive(level >= 4);
    }
}
