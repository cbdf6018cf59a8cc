// Stand-in hook: clears Quest Machine's registry of quest instances and containers between tests.
namespace UnityEngine
{
    public static partial class StandIn
    {
        static partial void ResetQuests()
        {
            PixelCrushers.QuestMachine.QuestMachine.Reset();
            PixelCrushers.QuestMachine.QuestGeneratorEntity.Reset();
        }
    }
}
