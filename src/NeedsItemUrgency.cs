/*
 * This urgency function returns zero when a registered, procedurally generated quest already has
 * the observing NPC's entity type name as its first label. Otherwise it returns a random urgency.
 */
using PixelCrushers.QuestMachine;
using UnityEngine;

[CreateAssetMenu(menuName = "Pixel Crushers/Quest Machine/Generator/Urgency Functions/Needs Item Urgency Function")]
public class NeedsItemUrgency : UrgencyFunction
{
    public override string typeName
    {
        get { return "NEEDS ITEM"; }
    }

    public override float Compute(WorldModel worldModel)
    {
        string npcTypeName = worldModel.observer.entityType.name;
        var existingQuests = QuestMachine.GetAllQuestInstances();

        foreach (var questset in existingQuests)
        {
            // Only the first instance stored under each quest ID is inspected.
            var quest = questset.Value[0];
            
            if (quest == null) continue;
            if (!quest.isProcedurallyGenerated) continue;
                    
            if (quest.labels[0].value == npcTypeName)
            {
                return 0f;
            }
        }
        
        // The int overload of Random.Range excludes its maximum, so this yields a whole number
        // from 50 to 99.
        float urgency = UnityEngine.Random.Range(50, 100);
        return urgency;
    }
}
