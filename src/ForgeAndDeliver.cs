/*
 * This action asset type has no members; NoticeBoardPlanToQuestBuilder picks out plan steps that
 * use it by exact type.
 */
using PixelCrushers.QuestMachine;
using UnityEngine;

[CreateAssetMenu(menuName = "Pixel Crushers/Quest Machine/Generator/Forge and Deliver Action")]
public class ForgeAndDeliver : Action
{

}
