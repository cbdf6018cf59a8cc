/*
 * Sets up the village from quest progress when scene state loads. LoadSceneState picks the
 * entrance cutscene and shows one of the two notice boards. It places Porgy's quest giver at the
 * wait spot when he should appear, and it shows Feldspar based on the order counter.
 * ResetPorgyQuestGiver is registered with dialogue Lua on enable and unregistered on destroy.
 */
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;

using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Playables;

public class LumberjackVillageManager : WTIHSceneManager
{
	[SerializeField] private Transform cutscenesParent;

	[Space]
	[SerializeField] private GameObject brokenNoticeBoard;
	[SerializeField] private GameObject repairedNoticeBoard;

	[Space]
	[SerializeField] private GameObject feldspar; 		// Appears when player returns from patrol post
	
	[Space]
	[SerializeField] private GameObject porgyAppears; 		// Appears after sorrow valley quest completion
	[SerializeField] private NPCAgent porgyQuestGiver; 		// Appears after sorrow valley quest completion
	[SerializeField] private AIUsable porgyQuestGiverWaitSpot; 		// Appears after sorrow valley quest completion

	protected override void LoadSceneState()
	{
		base.LoadSceneState();

		// Being on the active "Travel to Lumberjack" node marks the first visit. The children
		// "First Time Entrance" and "Normal Entrance" must exist under cutscenesParent, or Find
		// returns null and GetComponent throws.
		bool firstTime = QuestMachine.GetQuestNodeState("MeetingLumberjacks", "Travel to Lumberjack") == QuestNodeState.Active;
		if (firstTime)
		{
			cutscenesParent.Find("First Time Entrance").GetComponent<PlayableDirector>().Play();
		}
		else
		{
			cutscenesParent.Find("Normal Entrance").GetComponent<PlayableDirector>().Play();
		}

		// In a testing scene the board counts as repaired only when testingFrom is DEFAULT.
		// Otherwise it needs MeetingLumberjacks to be Successful.
		bool boardRepaired = testingScene ? testingFrom == SceneHandler.LoadingFrom.DEFAULT : QuestMachine.GetQuestState("MeetingLumberjacks") == QuestState.Successful;
		brokenNoticeBoard.SetActive(!boardRepaired);
		repairedNoticeBoard.SetActive(boardRepaired);
		
		bool sorrowValleyQuestDone = QuestMachine.GetQuestState("MakingAKnight") == QuestState.Successful && QuestMachine.GetQuestState("DealWithPorgy") == QuestState.WaitingToStart;
		porgyAppears.SetActive(sorrowValleyQuestDone);
		
		// Uses activeInHierarchy, so an inactive parent of porgyAppears also skips placing the
		// quest giver.
		if (porgyAppears.activeInHierarchy)
		{
			porgyQuestGiver.transform.position = new Vector3(porgyQuestGiverWaitSpot.Position.transform.position.x - 1f, porgyQuestGiver.transform.position.y, porgyQuestGiver.transform.position.z);
			porgyQuestGiver.WaitAtTarget(porgyQuestGiverWaitSpot.gameObject);
		}

		bool orderQuestDone = QuestMachine.GetQuestState("MysteriousRequest") == QuestState.Successful;
		int ordersCompleted = DialogueLua.GetVariable("OrdersCompleted").asInt;
		// For example, OrdersCompleted of 2 with MysteriousRequest unfinished shows Feldspar. A
		// count of 1, or a finished quest, hides him.
		feldspar.SetActive((ordersCompleted >= 2) && !orderQuestDone);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Lua.RegisterFunction(nameof(ResetPorgyQuestGiver), this, SymbolExtensions.GetMethodInfo(() => this.ResetPorgyQuestGiver()));
	}

	// Unregister Lua function when destroyed
	protected override void OnDestroy()
	{
		base.OnDestroy();
		Lua.UnregisterFunction(nameof(ResetPorgyQuestGiver));
	}

	/// <summary>
	/// Invoked from Lua
	/// </summary>
	public void ResetPorgyQuestGiver()
	{
		porgyQuestGiver.ReturnToPassive();
	}
}
