// Shared test setup: a fresh engine and a temporary data folder per test, as a new process of the game would start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in and the game keep static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameFixture : IDisposable
{
    public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    public GameFixture()
    {
        StandIn.Reset();
        StandIn.DataFolder = DataFolder;
        // Unity's test runner runs in the editor: quitting paths stop at their isEditor check.
        StandIn.IsEditor = true;
        // Statics a new process starts with: the game's static fields back to their first values.
        Statics.Restore();
    }

    /// <summary>The game's static fields as the process started with them; collections that started empty start empty again.</summary>
    static class Statics
    {
        static readonly List<(FieldInfo field, object value)> first = typeof(GameManager).Assembly.GetTypes()
            .Where(t => !t.IsGenericTypeDefinition && !t.Name.StartsWith("<"))
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral && (!f.Name.Contains("<") || f.Name.EndsWith("k__BackingField")))
            .Select(f => (f, f.GetValue(null) is Array a ? a.Clone() : f.GetValue(null))).ToList();

        public static void Restore()
        {
            foreach (var (field, value) in first)
            {
                bool empty = value is IEnumerable e && !(value is string || value is Array) && !e.Cast<object>().Any();
                if (field.IsInitOnly) { if (empty) value.GetType().GetMethod("Clear")?.Invoke(value, null); }
                else field.SetValue(null, empty ? Activator.CreateInstance(value.GetType()) : value is Array a ? a.Clone() : value);
            }
        }
    }

    /// <summary>Boots as the program does: the StartMenu scene built, scene loads hooked.</summary>
    public SceneObjects Boot() => SceneBuilder.Boot();

    protected static PlayerInventoryManager Inv => GameManager.Instance.PlayerInventory;
    protected static Item It(string name) => PlayerInventoryManager.GetItemFromName(name);
    // A private instance field, read by reflection.
    protected static T Private<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    protected static void NoErrors() => Assert.True(StandIn.Exceptions.Count == 0, string.Join("\n", StandIn.Exceptions));

    public void Dispose()
    {
        StandIn.Reset();
        if (Directory.Exists(DataFolder)) Directory.Delete(DataFolder, true);
    }
}
