/*
 * Gives the Scythe NPC an item-holding animator and a harvesting-only schedule. After save data is
 * applied, this happens if WeedingOutTheSwamp is Successful. Dialogue Lua can also trigger it
 * through the name "UpdateScythe", which first trades the player's enchanted Iron_Scythe for coins
 * and enchanted wood.
 */
using System.Collections.Generic;
using System.Linq;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;

using PixelCrushers.QuestMachine;

public class ScytheSceneManager : MonoBehaviour
{
	[Space]
	[SerializeField] private NPCAgent scythe;
	[SerializeField] private AnimatorOverrideController withItemAnimator;
	
	[Space]
	[SerializeField] private AnimationClip transitionToCutting;
	[SerializeField] private AnimationClip cuttingLoop;
	[SerializeField] private AnimationClip transitionOutOfCutting;

	[Space]
	[SerializeField] private Item enchantedWood;
	
	private void OnEnable()
	{
		SaveSystem.saveDataApplied += OnSaveDataApplied;
		
		Lua.RegisterFunction("UpdateScythe", this, SymbolExtensions.GetMethodInfo(() => this.UpdateScytheWithItem()));
	}
	
	private void OnDisable() 
	{
		SaveSystem.saveDataApplied -= OnSaveDataApplied;
		
		Lua.UnregisterFunction("UpdateScythe");
	}

	private void OnSaveDataApplied()
	{
		if (QuestMachine.GetQuestState("WeedingOutTheSwamp") != QuestState.Successful)
		{
			return;
		}

		SetScytheWithItem();
	}

	private void SetScytheWithItem()
	{
		scythe.NPCController.Animator.runtimeAnimatorController = withItemAnimator;
		
		// Replaces the schedule with one day holding a single HARVESTING activity that is given
		// the three cutting clips.
		scythe.schedule = new ScheduleDay[1]
		{
			new ScheduleDay(new List<ScheduleActivity>()
			{
				new ScheduleActivity(AIUsable.UsableType.HARVESTING,0, transitionToCutting, cuttingLoop, transitionOutOfCutting)
			})
		};
	}

	public void UpdateScytheWithItem()
	{
		// Only an enchanted Iron_Scythe counts.
		var enchantedScythe = GameManager.Instance.PlayerInventory.ItemsInInventory.FirstOrDefault(x => x.enchanted && x.itemSO.name == "Iron_Scythe"); 
		
		// Without an enchanted Iron_Scythe nothing changes: no items move, and the NPC keeps its
		// current animator and schedule.
		if (enchantedScythe == null)
		{
			return;
		}
		
		// Removes that one scythe, then adds 50 coins and 10 enchanted wood.
		GameManager.Instance.PlayerInventory.RemoveItemFromPlayerInventory(enchantedScythe);
		GameManager.Instance.PlayerInventory.ChangeCoinAmount(50);
		GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(enchantedWood, 10);
		
		SetScytheWithItem();
	}
}
