/*
 * Exposes tile trap and effect routines to Lua scripts, registered while this component is
 * enabled. TootsTrap breaks the tile under the player, charges energy and animates the player back
 * to the cell saved by StoreTootsSwampEntry. SorrowValleyCactus restores energy and tweens the
 * poisoned level that LateUpdate feeds into a post-processing volume.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using System.Linq;
using System;
using DG.Tweening;
using UnityEngine.Tilemaps;
using UnityEngine.Rendering;

public class TilesAction : MonoBehaviour
{
    static Vector3Int lastTootsEntry;

    Volume poisonedEffect;

    public static bool AteCactusFruit;
    public static Sequence poisonIncrease;

    private void OnEnable()
    {
        // Methods are found by reflection by name. The Lua name IceSlide maps to
        // SlidePlayerForward.
        Lua.RegisterFunction("TootsTrap", this, typeof(TilesAction).GetMethod("TootsTrap"));
        Lua.RegisterFunction("StoreTootsSwampEntry", this, typeof(TilesAction).GetMethod("StoreTootsSwampEntry"));
        Lua.RegisterFunction("SorrowValleyCactus", this, typeof(TilesAction).GetMethod("SorrowValleyCactus"));
        Lua.RegisterFunction("IceSlide", this, typeof(TilesAction).GetMethod("SlidePlayerForward"));
        // The volume is looked up by child name under the map manager's effect parent. If that
        // child is absent, GetComponent throws.
        poisonedEffect = MapManager.Instance.PPEffectParent.Find("Poisoned Effect").GetComponent<Volume>();
    }

    private void OnDisable()
    {
        Lua.UnregisterFunction("TootsTrap");
        Lua.UnregisterFunction("StoreTootsSwampEntry");
        Lua.UnregisterFunction("SorrowValleyCactus");
    }


    private void LateUpdate()
    {
        // Copied every frame, so tweening PoisonedLevel drives the on-screen effect directly.
        poisonedEffect.weight = GameManager.Instance.PlayerStats.PoisonedLevel;
    }


    public static void TootsTrap()
    {
        PlayerPawn player = PlayerPawn.Instance;
        player.State = CharacterController2D.State.BLOCKED;
        player.CurrentMove?.Kill();
        player.ResetPlayerInput();
        // Rounds the world position to the nearest cell. For example, (3.6, 2.4) gives (4, 2).
        Vector3Int tileToBreak = new Vector3Int(Mathf.RoundToInt(player.transform.position.x), Mathf.RoundToInt(player.transform.position.y), 0);

        TileSettings tSettings = Resources.Load<TileSettings>("Tile Settings/Swamp/Toots Swamp Broken Tile");
        TileBase brokenTile = tSettings.tiles[UnityEngine.Random.Range(0, tSettings.tiles.Length)];

        GameManager.Instance.PlayerStats.SpendEnergy(10, true);
        MapManager.ChangeTile(tileToBreak, brokenTile);

        // The logical cell changes at once, while the transform jumps only after the first
        // vertical animation completes. The State returns to NORMAL after the second one.
        player.CurrentPosition = lastTootsEntry;
        // The player faces down when the entry cell is at or above the broken tile, otherwise up.
        player.LastOrientation = player.CurrentPosition.y >= tileToBreak.y ? Vector2.down : Vector2.up;

        player.PlayVerticalAnimation(false, lastTootsEntry).OnComplete(() =>
        {
            CameraManager.Instance.SlowlyMoveActiveCameraToPosition(new Vector2(lastTootsEntry.x, lastTootsEntry.y), 1f, 0);
            player.transform.position = new Vector3(lastTootsEntry.x, lastTootsEntry.y, player.transform.position.z);
            player.PlayVerticalAnimation(true, lastTootsEntry, 0.75f).OnComplete(() =>
            {
                player.State = CharacterController2D.State.NORMAL;
            });
        });
    }


    public static void StoreTootsSwampEntry()
    {
        // Must run before TootsTrap. Until then lastTootsEntry is (0,0,0).
        lastTootsEntry = PlayerPawn.Instance.CurrentPosition;
    }

    public static void SorrowValleyCactus()
    {
        GameManager.Instance.PlayerStats.RecoverEnergy(20f);
        AteCactusFruit = true;

        float poisonTime = 1f;

        //Increase Poisoned UI levels
        poisonIncrease?.Kill();
        poisonIncrease = DOTween.Sequence();
        // PoisonedLevel rises to 1 over one second. After a further one-second interval
        // AteCactusFruit is cleared.
        poisonIncrease.Append(DOTween.To(() => GameManager.Instance.PlayerStats.PoisonedLevel,
            x => GameManager.Instance.PlayerStats.PoisonedLevel = x,
            1f,
            poisonTime))
            .AppendInterval(1)
            .OnComplete(() => AteCactusFruit = false);
    }

    public static void RunLua(string luaCode)
    {
        if (string.IsNullOrEmpty(luaCode))
        {
            return;
        }
        // Null or empty input runs nothing.
        Lua.Run($"{luaCode}");
    }

    public static void SlidePlayerForward()
    {
        PlayerPawn player = PlayerPawn.Instance;
        // The player stays BLOCKED here; any release is left to SlideForward.
        player.State = CharacterController2D.State.BLOCKED;
        player.SlideForward();
    }

}
