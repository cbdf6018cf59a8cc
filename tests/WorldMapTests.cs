// Jobs 61–67 (group K, the world map): leaving to the map, exploring, terraforming, visiting, camping, portals and teleports, map pawns.
using System;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;
using static SceneBuilder;
using Biome = TileSettings.Biome;

public class WorldMapTests : GameFixture
{
    // The map's tiles, rows from y = 7 down to y = -7, columns from x = -4 to 21; each letter a tile asset.
    static readonly string[] Rows =
    {
        "mmmmmmmmmmmmmmmmmmmmmmmmmm",
        "m,,,,,,,,,,,,,,,,,,,,,,,Om",
        "m,,,,,,,,,,,,,,,,,,,,,,,,m",
        "m.......................,m",
        "m.......................,m",
        "m.......O...............,m",
        "m...tr..................,m",
        "m..V....f...............,m",
        "m...M...................,m",
        "m.......................,m",
        "mbbbbbbbbbbbbbbbbbbbbbbbbm",
        "m~~~~~~R~~~~~~~~~~~~~~~~~m",
        "mb~~~~~~~~~~~~~~~~~~~~~~~m",
        "mb~~~~~~~~~~~~~~~~~~~~~~~m",
        "mmmmmmmmmmmmmmmmmmmmmmmmmm",
    };
    static readonly Dictionary<char, string> Legend = new Dictionary<char, string>
    {
        ['.'] = "Forest_Grass_1", [','] = "Plain_Grass", ['r'] = "Forest_Rocks", ['t'] = "Forest_Trees_1", ['V'] = "Player_Village",
        ['M'] = "Abandoned_Mine", ['O'] = "Ancient_Portal", ['f'] = "Plain_Fence", ['b'] = "Beach", ['~'] = "Sea", ['R'] = "Reef", ['m'] = "Mountain",
    };
    static TileBase T(char c) => Resources.Load<TileBase>("Tiles/" + Legend[c]);

    // Where the scene holds the pawn before any save moves it, and the scene's other pawns (children of the tilemap).
    Vector3Int start;
    Action<Transform> pawns;

    public WorldMapTests()
    {
        // Statics a new process starts with.
        MapManager.TilesData.Clear();
        MapManager.TileBeforeCamp = null;
        MapCacheManipulation.RestartCache();
        MapCacheManipulation.ResetCamp = false;
        PlayerPawn.CartUpgrades = "";
        PlayerPawn.LastTargetPawn = null;
        PlayerPawn.InFerry = null;
        PlayerCampManager.LastSafeMapLocation = Vector3Int.zero;
        SceneHandler.loadingFrom = SceneHandler.LoadingFrom.DEFAULT;
        Boot();
        StandIn.BuildScene = n => { Build(n); if (n == "WorldMap") Map(); };
        StandIn.Frame(3);
    }

    // The world map scene: A* graphs (land, sea) over the map, the map manager with its tilemap, clouds and effects, then the player pawn.
    void Map()
    {
        var a = Root("A*");
        var astar = a.AddComponent<AstarPath>();
        astar.data.graphs = new[] { Graph(), Graph() };
        astar.Scan();
        a.SetActive(true);

        var go = Root("Map Manager");
        var m = go.AddComponent<MapManager>();
        go.AddComponent<BlockManager>();
        go.AddComponent<TilesAction>();
        var map = UI<Tilemap>(UI<Grid>(go, "Grid").gameObject, "Tilemap");
        for (int row = 0; row < Rows.Length; row++)
            for (int col = 0; col < Rows[row].Length; col++)
                map.SetTile(new Vector3Int(col - 4, 7 - row, 0), T(Rows[row][col]));
        var info = map.gameObject.AddComponent<MapInformation>();
        Set(info, "HiddenTreasures", new List<Treasure>());
        Set(info, "HiddenPawns", new PawnController[0]);
        pawns?.Invoke(map.transform);
        Set(m, "tilesDatabase", Resources.Load<TilesDatabase>("TilesDatabase"));
        Set(m, "lighthouseBuilding", Resources.Load<Building>("Buildings/8_Lighthouse"));
        Set(m, "animationTimes", new[] { 0.1f, 0.1f, 0.1f, 0.1f });
        Set(m, "topOffset", new Vector3(0, 0.2f));
        Set(m, "bottomOffset", new Vector3(0, -0.1f));
        Set(m, "correspondingTilesForElevator", new TileBase[0]);
        Set(m, "walkingElevatorPos", new Vector3Int[0]);
        m.PPEffectParent = UI<RectTransform>(go, "Post Processing");
        UI<UnityEngine.Rendering.Volume>(m.PPEffectParent.gameObject, "Poisoned Effect");
        var cover = m.CloudCover = UI<CloudCover>(go, "Cloud Cover");
        var holder = UI<RectTransform>(go, "Prefabs").gameObject;
        holder.SetActive(false);
        var cloud = UI<RectTransform>(holder, "Cloud").gameObject;
        UI<SpriteRenderer>(cloud, "Sprite");
        Set(cover, "cloudCoverPrefabs", new[] { cloud });
        Set(cover, "fadeDuration", 0.3f);
        Set(cover, "slideDuration", 0.5f);
        go.SetActive(true);

        var p = Root("Player Pawn");
        p.tag = "Player";
        p.transform.position = start;
        Input(p);
        var pawn = p.AddComponent<PlayerPawn>();
        p.AddComponent<UIInputController>();
        Set(pawn, "walkableTiles", new List<Biome> { Biome.FOREST, Biome.SWAMP, Biome.VALLEY, Biome.PLAIN, Biome.FARM, Biome.DESERT, Biome.BEACH, Biome.TROPICAL });
        Fill(pawn, 0);
        p.SetActive(true);
    }

    // Nodes on whole tiles, x from -22 to 21, y from -8 to 7.
    static GridGraph Graph()
    {
        var g = new GridGraph { center = new Vector3(-0.5f, -0.5f, 0) };
        g.SetDimensions(44, 16, 1);
        return g;
    }

    static PlayerPawn Pawn => PlayerPawn.Instance;
    static float Energy => GameManager.Instance.PlayerStats.Energy.CurrentEnergy;
    static void NoErrors() => Assert.True(StandIn.Exceptions.Count == 0, string.Join("\n", StandIn.Exceptions));

    // Loads a scene as the game does; on the map, the first visit's tutorial is closed with Cancel.
    static void Go(string scene)
    {
        SceneHandler.Load(scene);
        Assert.True(StandIn.RunUntil(() => SceneHandler.GetCurrentScene().name == scene));
        StandIn.RunSeconds(1);
        if (UIManager.Instance.CurrentWindow is HelpWindow) { StandIn.Tap("<Keyboard>/backspace"); StandIn.RunSeconds(1); }
    }

    // Holds a direction key for a while (the pawn keeps stepping while it is held), then lets the last step end.
    static void Hold(string key, float seconds)
    {
        StandIn.Press("<Keyboard>/" + key);
        StandIn.RunSeconds(seconds);
        StandIn.Release("<Keyboard>/" + key);
        StandIn.RunSeconds(0.5f);
    }

    [Fact] // Job 62
    public void WalkingTheMapSpendsEnergyPerStepAndLiftsTheCloudsAround()
    {
        Go("WorldMap");
        Assert.Equal(Vector3Int.zero, Pawn.CurrentPosition);
        Assert.True(CloudCover.Clouds.ContainsKey(new Vector3Int(3, 0, 0)));
        float energy = Energy;
        // East on forest grass until the fence stops the pawn.
        Hold("d", 1.1f);
        Assert.Equal(new Vector3Int(4, 0, 0), Pawn.CurrentPosition);
        Assert.Equal(new Vector3(4, 0, 0), Pawn.transform.position);
        Assert.InRange(energy - Energy, 2, 2.2f);
        Assert.False(CloudCover.Clouds.ContainsKey(new Vector3Int(7, 0, 0)));
        Assert.True(CloudCover.Clouds.ContainsKey(new Vector3Int(8, 0, 0)));
        NoErrors();
    }
}
