// Stand-in hook: clears the Dialogue System's static state (Lua environment, manager, sequencers, actors) between tests.
namespace UnityEngine
{
    public static partial class StandIn
    {
        static partial void ResetDialogue()
        {
            PixelCrushers.DialogueSystem.DialogueManager.ResetState();
        }
    }
}
