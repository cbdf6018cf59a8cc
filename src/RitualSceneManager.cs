using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;
using UnityEngine.Tilemaps;

public class RitualSceneManager : MonoBehaviour
{
	[SerializeField] private SpriteRenderer groundRenderer;
	[SerializeField] private Sprite normalGround;
	[SerializeField] private Sprite explodedGround;

	[Space]
	[SerializeField] private GameObject brokenAlembic;
	[SerializeField] private GameObject repairedAlembic;

	[Space]
	[SerializeField] private Vector3Int sorrowValleyTeleportPos;
	
	private AlembicSlot[] alembicSlots;
	
	private void Start()
	{
		SaveSystem.saveDataApplied += OnSaveDataApplied;
	}

	private void OnDisable() 
	{
		SaveSystem.saveDataApplied -= OnSaveDataApplied;

		ItemRecipient.OnTriedSolution -= CheckAlembic;
	}

	private void OnSaveDataApplied()
	{
		// The alembic counts as broken until the "Fix the Alembic" node is True; a failed test
		// leaves the ground exploded and shows neither alembic as repaired.
		bool alembicBroken = QuestMachine.GetQuestNodeState("AlchemistsChallenge", "Fix the Alembic") != QuestNodeState.True;

		bool failedTest = QuestMachine.GetQuestNodeState("AlembicTest", "Test the Alembic") == QuestNodeState.True;

		//Change ground sprite
		groundRenderer.sprite = failedTest ? explodedGround : normalGround;
		
		//Get slots for later checking
		alembicSlots = brokenAlembic.GetComponentsInChildren<AlembicSlot>();
		
		//Activate relevant alembic
		brokenAlembic.SetActive(alembicBroken);
		// After a failed test both alembic objects stay hidden.
		repairedAlembic.SetActive(!alembicBroken && !failedTest);
		
		//Hook up repair listener
		if (alembicBroken)
		{
			// The listener is added only while the alembic is broken; OnDisable removes it in
			// every case.
			ItemRecipient.OnTriedSolution += CheckAlembic;
		}
	}

	private void CheckAlembic()
	{
		//End if not all slots are correct
		foreach (var alembicSlot in alembicSlots)
		{
			if (!alembicSlot.Solved)
			{
				return;
			}
		}

		//If they are, invoke repair message
		MessageSystem.SendMessage(this, "Repaired", "Alembic");
	}

	public void GoToSorrowValley()
	{
		//Change player tile
		MapCacheManipulation.ChangePlayerTile(sorrowValleyTeleportPos, false);
		
		//Change last safe cache to be here
		PlayerCampManager.LastSafeMapLocation = SorrowValleyCampManager.LastSorrowValleyCampEntrance = sorrowValleyTeleportPos;
		
		//Add day
		GameManager.Instance.IncreaseDaysCount();
		// Arrival is on the next day at 21:00 at normal game speed.
		TimeManager.Instance.SetTimeOfDay(21f);
		TimeManager.Instance.SetGameSpeed(1f);

		//Go to map
		SceneHandler.Load(SceneHandler.Scene.WorldMap.ToString());
	}
}
