// The game's part for the tests: the stand-in game filled as the example fills it, the sample
// plug-in folder written beside UmaChibi.dll, the plug-in created as the loader does, the log read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DM;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.GameState;
using UnityEngine;

// Tests share statics (the engine's objects, the plug-in's caches, Harmony), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

internal sealed class World : IDisposable
{
    /// <summary>
    /// Folder of the plug-in assembly; the sample plug-in files are written here and cleared from
    /// here.
    /// </summary>
    internal static readonly string Root = Path.GetDirectoryName(typeof(UmaChibiPlugin).Assembly.Location);
    internal readonly ContentDatabase Database = new ContentDatabase();
    internal readonly UnitBlueprint[] Bases;
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;

    internal World()
    {
        // Each World clears the engine, every Harmony patch and the files an earlier test left in
        // Root, so every test starts from the same state.
        Engine.Reset();
        new Harmony("tests").UnpatchAll();
        // Generated icon and voice folders and all .umabin and .txt files are removed before the
        // sample folder is written again.
        foreach (string folder in new[] { "icons", "voices" })
            if (Directory.Exists(Path.Combine(Root, folder))) Directory.Delete(Path.Combine(Root, folder), true);
        foreach (string file in Directory.GetFiles(Root, "*.umabin").Concat(Directory.GetFiles(Root, "*.txt"))) File.Delete(file);
        PackWriter.Folder(Root);
        // Tests begin in the placement state; Battle switches them to the battle state.
        GameStateManager.Instance.GameState = Landfall.TABS.GameState.GameState.PlacementState;
        // Three base units, each with a weapon prefab named by the given weapon text.
        Bases = new[] { Base(1001, "UNIT_LEGACY_LEG_BOXER", "Boxing_Gloves Weapons_VB"), Base(1002, "UNIT_MEDIEVAL_SQUIRE", "Sword"), Base(1003, "UNIT_MEDIEVAL_LONGBOW", "Bow") };
        var medieval = new Faction();
        medieval.Entity.GUID = new DatabaseID(0, 2001);
        medieval.Entity.Name = "FACTION_MEDIEVAL";
        Database.LandfallContentDatabase.AddFaction(medieval);
        ContentDatabase.SetInstance(Database);
        Localizer.SetLanguage(Localizer.Language.LANG_EN_US, new Dictionary<string, string>
        {
            { "UNIT_LEGACY_LEG_BOXER", "Boxer" }, { "UNIT_MEDIEVAL_SQUIRE", "Squire" },
            { "UNIT_MEDIEVAL_LONGBOW", "Archer" }, { "FACTION_MEDIEVAL", "Medieval" },
        });
        // Console output is captured last, so Log holds only what is written after setup; Dispose
        // restores the saved writer.
        Console.SetOut(log);
    }

    internal UnitBlueprint Base(int id, string key, string weapon)
    {
        var prefab = new GameObject(weapon);
        prefab.SetActive(false);
        // Every base has 60 health and costs 80, whatever its id.
        var unit = new UnitBlueprint { health = 60f, Cost = 80, RightWeapon = prefab };
        unit.Entity.GUID = new DatabaseID(0, id);
        unit.Entity.Name = key;
        Database.LandfallContentDatabase.AddUnit(unit);
        return unit;
    }

    public void Dispose() { Console.SetOut(console); }

    internal string Log => log.ToString();
    /// <summary>
    /// Counts non-overlapping occurrences: splitting "a-b-a" on "a" gives three parts, so the count
    /// is 2.
    /// </summary>
    internal int Count(string text) => Log.Split(text).Length - 1;
    /// <summary>
    /// Null until a faction named Uma Chibi has been added to the database.
    /// </summary>
    internal Faction Registered => Database.LandfallContentDatabase.GetFactions().FirstOrDefault(f => f.Entity.Name == "Uma Chibi");

    internal void Step(float seconds, float frame = 1f / 60f)
    {
        // Runs seconds / frame steps, rounded to the nearest whole number: .1 s at 1/60 s is 6
        // steps, and a span under half a frame runs none.
        for (int i = (int)Math.Round(seconds / frame); i > 0; i--) Engine.Step(frame);
    }

    internal void Start() { new GameObject("BepInEx_Manager").AddComponent<UmaChibiPlugin>(); }

    internal Faction Register()
    {
        // Six frames of 1/60 s give the plug-in time to register; the result is null if it has not
        // registered.
        Start();
        Step(.1f);
        return Registered;
    }

    internal static Unit Spawn(UnitBlueprint blueprint)
    {
        Unit unit;
        blueprint.Spawn(Vector3.zero, Quaternion.identity, 0, out unit, 1f, true, false, false, null);
        return unit;
    }

    internal static void Battle() { GameStateManager.Instance.GameState = Landfall.TABS.GameState.GameState.BattleState; }

    /// <summary>
    /// The model node "n{index}_{name}" of a bound unit.
    /// </summary>
    internal static Transform Node(Unit unit, string name) =>
        unit.transform.Find("UmaChibi").GetComponentsInChildren<Transform>(true).First(t => t.name.Substring(t.name.IndexOf('_') + 1) == name);

    /// <summary>
    /// Writes the sample pack, after the caller's change, under the given file name in Root,
    /// replacing any file of that name.
    /// </summary>
    internal static void Pack(string file, Action<UmaModelPack> change)
    {
        UmaModelPack pack = PackWriter.Chibi();
        change(pack);
        File.WriteAllBytes(Path.Combine(Root, file), PackWriter.Write(pack));
    }

    /// <summary>
    /// Reads a private instance field by reflection; an unknown name makes GetField return null, so
    /// the call throws NullReferenceException, and a wrong T throws InvalidCastException.
    /// </summary>
    internal static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
}
