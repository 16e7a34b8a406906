// The game's part, and no more: it fills the stand-in game's database, creates the plug-in as the
// mod loader does, runs frames, enters battle, spawns a roster unit, hovers a unit button, and
// prints what a player would see of the new faction.
using System;
using System.Collections.Generic;
using System.Linq;
using DM;
using Landfall.TABS;
using Landfall.TABS.GameState;
using UnityEngine;
using UnityEngine.EventSystems;

internal static class Program
{
    private static UnitBlueprint Base(ContentDatabase database, int id, string key, float health, uint cost, string weapon)
    {
        var prefab = new GameObject(weapon);
        prefab.SetActive(false);
        var unit = new UnitBlueprint { name = key, health = health, Cost = cost, RightWeapon = prefab };
        unit.Entity.GUID = new DatabaseID(0, id);
        unit.Entity.Name = key;
        database.LandfallContentDatabase.AddUnit(unit);
        return unit;
    }

    private static int Main()
    {
        // 1. The game's content: two bases by key, one (the Archer) found only by its English name.
        var database = new ContentDatabase();
        Base(database, 1001, "UNIT_LEGACY_LEG_BOXER", 60f, 80, "Boxing_Gloves Weapons_VB");
        Base(database, 1002, "UNIT_MEDIEVAL_SQUIRE", 100f, 120, "Sword");
        Base(database, 1003, "UNIT_MEDIEVAL_LONGBOW", 70f, 140, "Bow");
        var medieval = new Faction { name = "FACTION_MEDIEVAL" };
        medieval.Entity.GUID = new DatabaseID(0, 2001);
        medieval.Entity.Name = "FACTION_MEDIEVAL";
        database.LandfallContentDatabase.AddFaction(medieval);
        ContentDatabase.SetInstance(database);
        Localizer.SetLanguage(Localizer.Language.LANG_EN_US, new Dictionary<string, string>
        {
            { "UNIT_LEGACY_LEG_BOXER", "Boxer" }, { "UNIT_MEDIEVAL_SQUIRE", "Squire" },
            { "UNIT_MEDIEVAL_LONGBOW", "Archer" }, { "FACTION_MEDIEVAL", "Medieval" },
        });

        // 2. The loader creates the plug-in; the scene has a camera.
        new GameObject("BepInEx_Manager").AddComponent<UmaChibiPlugin>();
        new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0f, 1.5f, -6f);

        // 3. Frames run until the faction is registered, then battle starts with one roster unit.
        Faction faction = null;
        for (int frame = 0; frame < 600 && faction == null; frame++)
        {
            Engine.Step(1f / 60f);
            faction = database.LandfallContentDatabase.GetFactions().FirstOrDefault(f => f.Entity.Name == "Uma Chibi");
        }
        if (faction == null) return 1;
        GameStateManager.Instance.GameState = Landfall.TABS.GameState.GameState.BattleState;
        Unit spawned;
        faction.Units[0].Spawn(Vector3.zero, Quaternion.identity, 0, out spawned, 1f, true, false, false, null);
        for (int frame = 0; frame < 240; frame++) Engine.Step(1f / 60f);

        // 4. The player hovers a unit button: one frame draws the tooltip, then the pointer leaves.
        var button = new GameObject("Unit button").AddComponent<UnitButton>();
        button.UnitID = faction.Units[0].Entity.GUID;
        button.OnPointerEnter(new PointerEventData());
        Engine.Step(1f / 60f);
        button.OnPointerExit(new PointerEventData());

        // 5. What a player sees of the new faction.
        Console.WriteLine();
        Console.WriteLine("Faction: " + faction.Entity.Name + " (index " + faction.index + ")");
        foreach (UnitBlueprint unit in faction.Units)
        {
            Sprite icon = unit.Entity.GetSpriteIcon();
            Console.WriteLine("- " + unit.Entity.Name + ", cost " + unit.GetUnitCost(false) + ", icon " +
                (icon == null ? "none" : icon.name + " " + icon.texture.width + "x" + icon.texture.height));
            Console.WriteLine("  " + unit.UnitDescription.Replace("\n", "\n  "));
        }
        return 0;
    }
}
