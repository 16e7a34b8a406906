using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

/// <summary>
/// Records the weapon the game hands each unit, so placement and clearance know what is held.
/// Without the hook no weapon is known and the game's own grip stays.
/// </summary>
internal static class NativeWeaponSpawn
{
    // Weak keys, so a unit that is gone takes its record with it.
    private static readonly ConditionalWeakTable<Unit, Holdable[]> held = new ConditionalWeakTable<Unit, Holdable[]>();

    internal static void Install()
    {
        var h = new Harmony("zalmelor.tabs.umachibi.weapon");
        h.Patch(AccessTools.Method(typeof(UnitBlueprint), "SpawnWeapon", new[] { typeof(Unit), typeof(GameObject), typeof(bool) }),
            postfix: new HarmonyMethod(typeof(NativeWeaponSpawn).GetMethod("Spawned", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)));
        Debug.Log("UMA_NATIVE_WEAPON_SPAWN_HOOK_READY");
    }

    /// <summary>
    /// Harmony binds postfix parameters by name, so unit and left must match SpawnWeapon's.
    /// </summary>
    private static void Spawned(Unit unit, bool left, Holdable __result)
    {
        if (unit != null) held.GetValue(unit, u => new Holdable[2])[left ? 0 : 1] = __result;
    }

    internal static Holdable Held(Unit unit, bool left)
    {
        Holdable[] hands;
        return unit != null && held.TryGetValue(unit, out hands) ? hands[left ? 0 : 1] : null;
    }
}

internal static class NativeGripAudit
{
    /// <summary>
    /// The joint on the weapon that ties it to the unit's own hand body, or null.
    /// </summary>
    internal static ConfigurableJoint Joint(Unit unit, Holdable held, bool left)
    {
        if (unit == null || held == null) return null;
        Transform hand = unit.transform.Find(left ? "Rigidbodies/Hand_Left" : "Rigidbodies/Hand_Right");
        if (hand == null) return null;
        return Array.Find(held.GetComponents<ConfigurableJoint>(), j => j.connectedBody != null && j.connectedBody.transform == hand);
    }
}
