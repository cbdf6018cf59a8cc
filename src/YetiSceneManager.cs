/*
 * Unless the checked WinterBlues node reports True, LoadSceneState replaces the yeti's schedule
 * with one day holding one GUARD activity that uses the sad clip.
 */
using System.Collections.Generic;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.QuestMachine;
using UnityEngine;

using Random = UnityEngine.Random;

public class YetiSceneManager : WTIHSceneManager
{
	[SerializeField] private NPCAgent yeti;
	[SerializeField] private AnimationClip sadYeti;
	
	protected override void LoadSceneState()
	{
		base.LoadSceneState();

		if (QuestMachine.GetQuestNodeState("WinterBlues", "") == QuestNodeState.True)
		{
			return;
		}

		yeti.schedule = new ScheduleDay[1]
		{
			new ScheduleDay(new List<ScheduleActivity>()
			{
				new ScheduleActivity(AIUsable.UsableType.GUARD, 0, null, sadYeti, null, 0.1f)
			})
		};
	}
}
