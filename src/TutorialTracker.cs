/*
 * Saves and restores tutorial progress through the save system. The five static usage flags are
 * copied into a TutorialData record along with the names of discovered tutorials, then serialised.
 * Loading copies them back and marks each tutorial as discovered only if its name is in the saved
 * list.
 */
using System;
using System.Linq;

public class TutorialTracker : PixelCrushers.Saver
{
    public static bool HasUsedSmelter;
    public static bool HasUsedAnvil;
    public static bool HasUsedGrindstone;
    public static bool HasUsedAssembly;
    public static bool HasOpenedInventory;

    private TutorialData t_data = new TutorialData();

    public override string RecordData()
    {
        t_data.HasUsedSmelter = HasUsedSmelter;
        t_data.HasUsedAnvil = HasUsedAnvil;
        t_data.HasUsedGrindstone = HasUsedGrindstone;
        t_data.HasUsedAssembly = HasUsedAssembly;
        t_data.HasOpenedInventory = HasOpenedInventory;

        System.Collections.Generic.List<string> discovered = new System.Collections.Generic.List<string>();
        foreach (Tutorial tutorial in TutorialManager.AllTutorials)
        {
            if (tutorial.Discovered)
            {
                discovered.Add(tutorial.name);
            }
        }

        t_data.TutorialsDiscovered = discovered.ToArray();
        return PixelCrushers.SaveSystem.Serialize(t_data);
    }

    public override void ApplyData(string s)
    {
        // Unreadable data is ignored and the current state is kept.
        TutorialData tData = PixelCrushers.SaveSystem.Deserialize(s, t_data);
        if (tData == null)
        {
            return;
        }

        t_data = tData;
        HasUsedSmelter = t_data.HasUsedSmelter;
        HasUsedAnvil = t_data.HasUsedAnvil;
        HasUsedGrindstone = t_data.HasUsedGrindstone;
        HasUsedAssembly = t_data.HasUsedAssembly;
        HasOpenedInventory = t_data.HasOpenedInventory;

        // Saved data without a discovered list leaves the tutorials' Discovered values unchanged.
        if (t_data.TutorialsDiscovered == null)
        {
            return;
        }

        foreach (Tutorial tutorial in TutorialManager.AllTutorials)
        {
            if (tutorial == null)
            {
                continue;
            }

            // Tutorials are matched by name, so one renamed after saving loads as undiscovered.
            tutorial.Discovered = t_data.TutorialsDiscovered.Contains(tutorial.name);
        }
    }
}
