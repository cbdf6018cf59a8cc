// Job 1, boot: GameManager.Awake (banks, Lua functions, inventory and knowledge), SteamworksHandler.Start, StartMenuManager.Start (splash once, menu).
using System.Linq;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class BootTests : GameFixture
{
    [Fact]
    public void BootLoadsTheGameAndOpensTheMenuAfterTheSplash()
    {
        var scene = Boot();
        StandIn.Frame();

        Assert.True(RuntimeManager.HasBankLoaded("Master"));
        var inventory = GameManager.Instance.PlayerInventory;
        Assert.Equal(4, inventory.PlayerInventoryGrid.GetLength(0));
        Assert.Equal(6, inventory.PlayerInventoryGrid.GetLength(1));
        Assert.Empty(inventory.ItemsInInventory);
        Assert.Equal(Resources.LoadAll<Building>("Buildings").Length, BlacksmithManager.AllBuildingsInGame.Length);
        Assert.NotEmpty(TutorialManager.AllTutorials);

        // Lua functions answer from the game's state.
        Assert.False(Lua.Run("return Discovered('Resource_Iron_Ingot')").asBool);
        It("Resource_Iron_Ingot").Discovered = true;
        Assert.True(Lua.Run("return Discovered('Resource_Iron_Ingot')").asBool);
        Assert.Equal(0, Lua.Run("return GetBuildingLevel('No_Such_Building')").asInt);

        // The splash runs with input off; then the menu opens on its start button.
        Assert.False(StartMenuManager.PlayedSplashScreen);
        Assert.False(scene.playerInput.inputIsActive);

        Assert.True(StandIn.RunUntil(() => StartMenuManager.PlayedSplashScreen, 900));
        Assert.True(scene.playerInput.inputIsActive);
        Assert.Equal("New Game", scene.startGameButton.MainText.text);
        Assert.Same(scene.startGameButton.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.All(scene.saveSlotButtons, b => Assert.Equal("New Game", b.SubtextText.text));
        // Steam is not running: SteamworksHandler.Start only logs its failed Init.
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ReturningToTheStartMenuKeepsTheGameManagerAndSkipsTheSplash()
    {
        var first = Boot();
        Assert.True(StandIn.RunUntil(() => StartMenuManager.PlayedSplashScreen, 900));
        Inv.ChangeCoinAmount(10, false, false);

        SceneHandler.Load("StartMenu");
        Assert.True(StandIn.RunUntil(() => SceneBuilder.Current != first && SceneBuilder.Current.playerInput.inputIsActive, 10));
        var again = SceneBuilder.Current;
        StandIn.Frame(5);

        // The scene's duplicate GameManager left; the kept one still answers dialogue's Lua calls.
        Assert.Same(first.gameManager, Object.FindObjectsOfType<GameManager>(true).Single());
        Assert.True(Lua.Run("return CheckCoinAmount(10)").asBool);
        Lua.Run("SetEnergyPercentage(0.5, false, false)");
        Assert.Equal(0.5f, GameManager.Instance.PlayerStats.Energy.GetEnergyPercentage());
        // No second splash: the menu is ready at once.
        Assert.Same(again.startGameButton.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.False(((Image)SceneBuilder.Get(again.startMenuManager, "splashBackground")).gameObject.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }
}
