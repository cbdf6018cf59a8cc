/*
 * Keeps one persistent music event instance and one ambiance event instance in FMOD, started after
 * the start-menu splash screen, and sets their parameters. Area, indoor and layer values are
 * applied only after the instances exist. A static handler subscribed to player-pawn movement maps
 * the pawn's current biome to a global "WorldMap…" parameter. It zeroes all biome parameters and
 * raises only the matching one whenever the biome's track changes.
 */
using FMOD.Studio;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicAndAmbiancePlayer : MonoBehaviour
{
    /// <summary>
    /// Only the first instance is kept; any later duplicate destroys its own GameObject in Start.
    /// </summary>
    public static MusicAndAmbiancePlayer Instance = null;

    /// <summary>
    /// These starting parameter values are pushed once, right after the events start.
    /// </summary>
    [SerializeField] private int initialArea = 0;
    [SerializeField] private int initialIsInBuilding = 0;
    [SerializeField] private int initialLayer = 0;

    [SerializeField] private EventReference music;
    [SerializeField] private EventReference ambiance;

    public FMOD.Studio.EventInstance Music { get { return currentMusicPlaying; } }
    public FMOD.Studio.EventInstance Ambiance { get { return currentAmbiancePlaying; } }

    public FMOD.Studio.EventInstance currentMusicPlaying;
    private FMOD.Studio.EventInstance currentAmbiancePlaying;

    private string lastZone;

    /// <summary>
    /// This maps biomes to track names used as suffixes of global "WorldMap" parameters. Several
    /// biomes share a track, for example FARM and PLAIN both use "Plain". WALL has no entry.
    /// </summary>
    private static readonly Dictionary<TileSettings.Biome, string> trackPerBiome = new Dictionary<TileSettings.Biome, string>
    {
        { TileSettings.Biome.FOREST, "Forest" },
        { TileSettings.Biome.SWAMP, "Swamp" },
        { TileSettings.Biome.VALLEY, "MistyValley" },
        { TileSettings.Biome.PLAIN, "Plain" },
        { TileSettings.Biome.FARM, "Plain" },
        { TileSettings.Biome.DESERT, "Desert" },
        { TileSettings.Biome.BEACH, "Tropical" },
        { TileSettings.Biome.WATER, "Tropical" },
        { TileSettings.Biome.SNOW, "Snowy" },
        { TileSettings.Biome.SORROWVALLEY, "SorrowValley" },
        { TileSettings.Biome.TROPICAL, "Tropical" },
    };

    private void Start()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // The event is static, so the handler is removed again in OnDestroy.
        PlayerPawn.OnPlayerStartedMove += UpdateMapSFX;
        StartCoroutine(StartMusicAfterSplashScreens());
    }

    private IEnumerator StartMusicAfterSplashScreens()
    {
        // The coroutine waits only in the start menu before the splash screen has played. Other
        // scenes start the music on the first coroutine step.
        if (!StartMenuManager.PlayedSplashScreen)
        {
            if (SceneHandler.GetCurrentScene().name == "StartMenu")
                yield return new WaitUntil(() => StartMenuManager.PlayedSplashScreen);
        }

        // The instances must exist before SwitchArea and SwitchLayer, because those methods set
        // parameters on the instances themselves.
        PlayMusicAndAmbiance(true);
        SwitchArea(initialArea);
        SwitchInsideSetting(initialIsInBuilding);
        SwitchLayer(initialLayer);

        UpdateMapSFX();
    }

    private void OnDestroy()
    {
        // A destroyed duplicate leaves the shared instance, the subscription and the sound
        // untouched.
        if (Instance != this)
            return;

        Instance = null;
        PlayerPawn.OnPlayerStartedMove -= UpdateMapSFX;
        PlayMusicAndAmbiance(false);
        StopAllCoroutines();
    }

    /// <summary> 
    /// Plays music for the current scene 
    /// </summary>
    /// <param name="play">    If we should play the music or not</param>
    public void PlayMusicAndAmbiance(bool play)
    {
        // A new game in a scene whose name contains "Miners" suppresses starting the music.
        // Stopping is still allowed.
        if (play && SceneHandler.loadingFrom == SceneHandler.LoadingFrom.NEWGAME)
        {
            if (SceneHandler.GetCurrentScene().name.Contains("Miners"))
                return;
        }

        if (play)
        {
            StartSound();
            return;
        }

        StopSound();
    }

    public void PlayMusic(bool play)
    {
        if (play && !music.IsNull)
        {
            // Unlike StartSound, this creates a new instance whenever it is called with true and
            // replaces the stored handle.
            currentMusicPlaying = RuntimeManager.CreateInstance(music);
            currentMusicPlaying.start();
        }
        else if (!play && currentMusicPlaying.isValid())
        {
            // ALLOWFADEOUT lets the event tail off, and release frees the instance once it has
            // stopped.
            currentMusicPlaying.stop(STOP_MODE.ALLOWFADEOUT);
            currentMusicPlaying.release();
        }
    }
    public void PlayAmbiance(bool play)
    {
        if (play && !ambiance.IsNull)
        {
            currentAmbiancePlaying = RuntimeManager.CreateInstance(ambiance);
            currentAmbiancePlaying.start();
        }
        else if (!play && currentAmbiancePlaying.isValid())
        {
            currentAmbiancePlaying.stop(STOP_MODE.ALLOWFADEOUT);
            currentAmbiancePlaying.release();
        }
    }

    /// <summary> 
    /// Starts a new FMOD instance 
    /// </summary>
    private void StartSound()
    {
        // If we're already playing an event, do not start a new instance
        if (currentMusicPlaying.isValid())
            return;

        // Each event reference is optional, and an unset reference leaves that instance as it was.
        if (!music.IsNull)
        {
            currentMusicPlaying = RuntimeManager.CreateInstance(music);
            currentMusicPlaying.start();
        }

        if (!ambiance.IsNull)
        {
            currentAmbiancePlaying = RuntimeManager.CreateInstance(ambiance);
            currentAmbiancePlaying.start();
        }
    }

    /// <summary>
    /// Fades out and releases the current music and ambiance
    /// </summary>
    private void StopSound()
    {
        if (currentMusicPlaying.isValid())
        {
            currentMusicPlaying.stop(STOP_MODE.ALLOWFADEOUT);
            currentMusicPlaying.release();
        }

        if (currentAmbiancePlaying.isValid())
        {
            currentAmbiancePlaying.stop(STOP_MODE.ALLOWFADEOUT);
            currentAmbiancePlaying.release();
        }
    }

    /* SOUND MODIFICATIONS */
    public void SwitchEventMusic(string param)
    {
        // This sets the parameter by label name rather than by number.
        currentMusicPlaying.setParameterByNameWithLabel("EventMusic", param);
    }
    public void SwitchArea(int i)
    {
        currentMusicPlaying.setParameterByName("SwitchArea", i);
        currentAmbiancePlaying.setParameterByName("SwitchArea", i);
    }
    public void SwitchInsideSetting(int i)
    {
        // This is a global studio parameter, so it affects every event and not only these two
        // instances.
        RuntimeManager.StudioSystem.setParameterByName("InsideBuilding", i);
    }
    public void SwitchLayer(int i)
    {
        currentMusicPlaying.setParameterByName("Layer", i);
        currentAmbiancePlaying.setParameterByName("Layer", i);
    }

    public static void UpdateMapSFX()
    {
        // Nothing changes while the world-map position is overridden or the pawn is on a WALL
        // tile.
        if (PlayerPawn.Instance == null || MapCacheManipulation.HasOverridenPlayerPos || PlayerPawn.Instance.CurrentBiome == TileSettings.Biome.WALL) // Wall making the player dead/hidden
            return;

        // The current biome must be a key in the map; any other biome throws here.
        string newEventBiome = trackPerBiome[PlayerPawn.Instance.CurrentBiome];
        // Moving between biomes that share a track, such as FARM to PLAIN, changes nothing.
        if (newEventBiome == Instance.lastZone)
            return;

        Instance.lastZone = newEventBiome;

        // Lower all event biome track volumes
        foreach (TileSettings.Biome b in (TileSettings.Biome[])System.Enum.GetValues(typeof(TileSettings.Biome)))
        {
            if (b == TileSettings.Biome.WALL)
                continue;

            if (trackPerBiome.ContainsKey(b))
            {
                string eventBiome = "WorldMap" + trackPerBiome[b];
                RuntimeManager.StudioSystem.setParameterByName(eventBiome, 0);
            }
        }


        RuntimeManager.StudioSystem.setParameterByName("WorldMap" + newEventBiome, PlayerPawn.Instance.CurrentBiome == TileSettings.Biome.WATER ? 2 : 1); // Raise high or low droplet based on biome
    }
}
