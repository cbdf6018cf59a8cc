/*
 * Switches Flapjack to a single cooking schedule aimed at the cooking station. This happens after
 * save data is applied when PancakeFlipper is Successful. Dialogue Lua can also trigger it through
 * UpdateFlapjack, which also takes one Iron_Spatula from the player.
 */
using System.Collections.Generic;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;

using PixelCrushers.QuestMachine;

public class PancakeFlipperSceneManager : MonoBehaviour
{
	[Space]
	[SerializeField] private NPCAgent flapjack;
	[SerializeField] private AIUsable cookingStation;

	private void OnEnable()
	{
		SaveSystem.saveDataApplied += OnSaveDataApplied;
		
		Lua.RegisterFunction(nameof(UpdateFlapjack), this, SymbolExtensions.GetMethodInfo(() => this.UpdateFlapjack()));
	}

	private void OnDisable() 
	{
		SaveSystem.saveDataApplied -= OnSaveDataApplied;
		
		Lua.UnregisterFunction(nameof(UpdateFlapjack));
	}

	private void OnSaveDataApplied()
	{
		if (QuestMachine.GetQuestState("PancakeFlipper") != QuestState.Successful)
		{
			return;
		}

		SetFlapjackSchedule();
	}
		
	private void SetFlapjackSchedule()
	{
		// Replaces the whole schedule with one day that holds one COOK activity, passing no
		// animation clips.
		flapjack.schedule = new ScheduleDay[1]
		{
			new ScheduleDay(new List<ScheduleActivity>()
			{
				new ScheduleActivity(AIUsable.UsableType.COOK, 0, null, null, null)
			})
		};

		flapjack.Target = cookingStation.Position;
	}

	public void UpdateFlapjack()
	{
		SetFlapjackSchedule();

		GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory("Iron_Spatula", 1);
	}
}
