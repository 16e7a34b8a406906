/*
 * Adds a new faction of chibi units to the game's content database and attaches a visual driver to
 * every unit spawned from those blueprints. Awake installs the hooks. Update polls every half
 * second: it calls TryRegister until the database is ready, then scans live units. TryRegister
 * clones base blueprints and a base faction and loads each model file into a template. Only after
 * that does it insert the clones into the database's private dictionaries, and it removes
 * everything it added if any step throws. TryBind finds the template by the unit's blueprint GUID,
 * so binding works only after registration has filled templates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using DM;
using Object = UnityEngine.Object;

[BepInPlugin("zalmelor.tabs.umachibi", "Uma Chibi", "0.8.1")]
public sealed class UmaChibiPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Set in Awake so the static Harmony postfix can reach the instance.
    /// </summary>
    internal static UmaChibiPlugin Current;

    private float nextScan;
    private bool registered;
    private bool stopped;
    private int attempts;
    private string root;

    private readonly Dictionary<DatabaseID, UmaVisualTemplate> templates = new Dictionary<DatabaseID, UmaVisualTemplate>();
    /// <summary>
    /// Holds the instance IDs of units whose bind failed during a scan, so later scans skip them.
    /// </summary>
    private readonly HashSet<int> rejected = new HashSet<int>();

    private void Awake()
    {
        Current = this;
        // The plugin DLL's folder; model, icon and render files are resolved against it.
        root = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        Logger.LogInfo("UMA_CHIBI_CANDIDATE_READY");
        PhysicalRigPilot.Configure(root);
        // Each hook has its own try block, so a failing hook only logs a warning and the others
        // still install.
        try
        {
            UmaUnitGuideRuntime.Install();
        }
        catch (Exception e)
        {
            Logger.LogWarning("UMA_GUIDE_HOOK_FAILED " + e.Message);
        }
        try
        {
            NativeWeaponSpawn.Install();
        }
        catch (Exception e)
        {
            Logger.LogWarning("UMA_NATIVE_WEAPON_SPAWN_HOOK_FALLBACK " + e.Message);
        }
        try
        {
            // Single throws when no Spawn overload, or more than one, has nine parameters with a
            // ref Unit as the fourth. The catch then leaves binding to the periodic scan.
            MethodInfo spawn = typeof(UnitBlueprint)
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Single(m => m.Name == "Spawn" && m.GetParameters().Length == 9 &&
                    m.GetParameters()[3].ParameterType == typeof(Unit).MakeByRefType());
            var harmony = new Harmony("zalmelor.tabs.umachibi.spawn");
            // Harmony matches Spawned's parameter to Spawn's by name, so renaming unitToSpawn
            // breaks the hook.
            harmony.Patch(spawn, postfix: new HarmonyMethod(
                typeof(UmaChibiPlugin).GetMethod("Spawned", BindingFlags.Static | BindingFlags.NonPublic)));
            Logger.LogInfo("UMA_IMMEDIATE_SPAWN_HOOK_READY");
        }
        catch (Exception e)
        {
            Logger.LogWarning("UMA_IMMEDIATE_SPAWN_FALLBACK " + e.Message);
        }
    }

    private void OnGUI()
    {
        UmaUnitGuideRuntime.Draw();
    }

    private void Update()
    {
        // unscaledTime keeps the half-second polling going while game time is paused or slowed.
        if (stopped || Time.unscaledTime < nextScan) return;
        nextScan = Time.unscaledTime + .5f;
        if (!registered)
        {
            // Registration is tried at most 120 times, about a minute of polling. An early return
            // from TryRegister means another try on the next poll; an exception stops registration
            // for good.
            if (++attempts > 120)
            {
                stopped = true;
                Logger.LogWarning("UMA_REGISTRATION_TIMEOUT");
                return;
            }
            try
            {
                TryRegister();
            }
            catch (Exception e)
            {
                stopped = true;
                Logger.LogError("UMA_REGISTRATION_FAILED: " + e);
            }
            return;
        }
        // Each scan visits every Unit in the scene. Units that are already bound, rejected or not
        // registered return early in TryBind.
        foreach (Unit unit in Object.FindObjectsOfType<Unit>())
            TryBind(unit, false);
        // Clearing the set lets rejected units be tried again and keeps the set from growing
        // without limit.
        if (rejected.Count > 2048) rejected.Clear();
    }

    private static void Spawned(ref Unit unitToSpawn)
    {
        if (Current != null) Current.TryBind(unitToSpawn, true);
    }

    private void TryBind(Unit u, bool immediate)
    {
        // A unit that already has a driver counts as bound, which stops the scan and the spawn
        // hook from binding it twice.
        if (u == null || u.unitBlueprint == null || u.GetComponent<UmaVisualDriver>() != null ||
            rejected.Contains(u.GetInstanceID())) return;
        UmaVisualTemplate template;
        if (!templates.TryGetValue(u.unitBlueprint.Entity.GUID, out template)) return;
        try
        {
            var driver = u.gameObject.AddComponent<UmaVisualDriver>();
            // A failed Bind destroys the half-set-up driver so the unit is not seen as bound, then
            // rethrows to the outer handler, which logs it.
            try
            {
                driver.Bind(u, template);
            }
            catch
            {
                Destroy(driver);
                throw;
            }
            Logger.LogInfo("UMA_VISUAL_BOUND " + u.unitBlueprint.Entity.Name + " immediate=" + immediate);
        }
        catch (Exception e)
        {
            // Only scan failures are remembered. A failure at spawn time leaves the unit for a
            // later scan to try again.
            if (!immediate) rejected.Add(u.GetInstanceID());
            Logger.LogWarning("UMA_VISUAL_FALLBACK: " + u.unitBlueprint.Entity.Name + " root=" +
                u.gameObject.name + " " + e.Message);
        }
    }

    /// <summary>
    /// Reads a non-public instance field by reflection. A missing field, a null value or a value of
    /// another type all throw.
    /// </summary>
    private static T Field<T>(object instance, string name) where T : class
    {
        FieldInfo field = instance.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        T value = field == null ? null : field.GetValue(instance) as T;
        if (value == null) throw new InvalidOperationException("Missing database field " + name);
        return value;
    }

    private void TryRegister()
    {
        ContentDatabase database = ContentDatabase.Instance();
        // Returning without an exception leaves registered false, so Update calls again after
        // another half second.
        if (database == null || database.LandfallContentDatabase == null || database.AssetLoader == null) return;
        LandfallContentDatabase content = database.LandfallContentDatabase;
        UnitBlueprint[] units = content.GetUnitBlueprints().Where(u => u != null).ToArray();
        Faction[] factions = content.GetFactions().Where(f => f != null).ToArray();
        if (units.Length == 0 || factions.Length == 0) return;

        Dictionary<string, string> english = Localizer.GetLanguage(Localizer.Language.LANG_EN_US);
        if (english == null) return;
        Func<string, string> translate = n => english.ContainsKey(n) ? english[n] : n;
        // Matches the base by internal key first, then by English name, skipping sub-units.
        // Take(2) keeps the unit only when it is the one match: two units sharing a name yield null,
        // so an ambiguous base is skipped instead of throwing.
        Func<UmaRoster.Entry, UnitBlueprint> find = e =>
            units.FirstOrDefault(u => string.Equals(u.Entity.Name, e.BaseKey, StringComparison.OrdinalIgnoreCase)) ??
            (units.Where(u => !u.Entity.Name.StartsWith("UNIT_SUBUNITS_", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(translate(u.Entity.Name), e.BaseName, StringComparison.OrdinalIgnoreCase))
                .Take(2).ToArray() is UnitBlueprint[] matches && matches.Length == 1 ? matches[0] : null);

        UmaRoster.Entry[] entries = UmaRoster.Entries
            .Where(e => find(e) != null && File.Exists(Path.Combine(root, e.File))).ToArray();
        // The first two usable roster entries must carry these IDs; otherwise nothing is
        // registered on this attempt.
        if (entries.Length < 2 || entries[0].Id != 196260101 || entries[1].Id != 196260102) return;

        UnitBlueprint[] bases = entries.Select(e => find(e)).ToArray();
        // The faction to clone is the one whose English name is Medieval.
        Faction baseFaction = factions.FirstOrDefault(f =>
            string.Equals(translate(f.Entity.Name), "Medieval", StringComparison.OrdinalIgnoreCase));
        if (bases.Any(x => x == null) || baseFaction == null) return;

        DatabaseID[] ids = entries.Select(e => new DatabaseID(0, e.Id)).ToArray();
        var factionId = new DatabaseID(0, 196260100);
        var unitMap = Field<Dictionary<DatabaseID, UnitBlueprint>>(content, "m_unitBlueprints");
        var factionMap = Field<Dictionary<DatabaseID, Faction>>(content, "m_factions");
        var assets = Field<Dictionary<DatabaseID, Object>>(database.AssetLoader, "m_nonStreamableAssets");
        // Any reserved ID already in the unit, faction or asset maps causes an exception, and
        // Update then stops retrying.
        if (ids.Any(id => unitMap.ContainsKey(id) || assets.ContainsKey(id)) ||
            factionMap.ContainsKey(factionId) || assets.ContainsKey(factionId))
            throw new InvalidOperationException("Reserved IDs already in use");

        string[] names = entries.Select(e => e.Name).ToArray();
        string[] files = entries.Select(e => e.File).ToArray();

        // The render runtime is configured, probed and loaded before any template is built.
        MiniRenderRuntime.Configure(root);
        MiniRenderRuntime.Probe(root);
        MiniRenderRuntime.LoadCustom(root);

        var clones = new UnitBlueprint[entries.Length];
        var visuals = new UmaVisualTemplate[entries.Length];
        Faction faction = null;
        try
        {
            for (int s = 0; s < entries.Length; s++)
            {
                string path = Path.Combine(root, files[s]);
                UmaModelPack pack = UmaModelPack.Load(path);
                // The outline is optional: if it fails to load it stays null and the template is
                // built without it.
                Dictionary<int, float[]> outline = null;
                try
                {
                    outline = NativeOutline.Load(path, pack);
                }
                catch (Exception e)
                {
                    Logger.LogWarning("UMA_OUTLINE_FALLBACK " + files[s] + " " + e.Message);
                }
                visuals[s] = UmaVisualTemplate.Create(pack, outline);
                clones[s] = Object.Instantiate(bases[s]);
                // If the clone shared its entity with the base, setting GUID and Name would rename
                // the base unit too, so that case aborts.
                if (ReferenceEquals(clones[s].Entity, bases[s].Entity))
                    throw new InvalidOperationException("Shared unit entity");
                clones[s].Entity.GUID = ids[s];
                clones[s].Entity.Name = names[s];
                FieldInfo secret = typeof(UnitBlueprint).GetField("m_isSecret", BindingFlags.Instance | BindingFlags.NonPublic);
                if (secret == null) throw new InvalidOperationException("Missing native secret flag");
                secret.SetValue(clones[s], false);
                UmaUnitGuideRuntime.Register(ids[s], entries[s], clones[s]);
                try
                {
                    UmaIconRuntime.Install(clones[s].Entity, root, files[s]);
                }
                catch (Exception e)
                {
                    Logger.LogWarning("UMA_ICON_FALLBACK " + names[s] + " " + e.Message);
                }
                // Props, prop data and prop database IDs are all emptied so the clone spawns
                // without the base unit's clothing. The checks that follow confirm that health and
                // cost are unchanged.
                clones[s].m_props = new GameObject[0];
                clones[s].m_propData = new PropItemData[0];
                FieldInfo propIds = typeof(UnitBlueprint).GetField("m_propDatabaseIds", BindingFlags.Instance | BindingFlags.NonPublic);
                if (propIds == null) throw new InvalidOperationException("Missing native prop IDs field");
                propIds.SetValue(clones[s], new DatabaseID[0]);
                if (clones[s].m_props.Length != 0)
                    throw new InvalidOperationException("Native clothes not cleared");
                if (clones[s].health != bases[s].health || clones[s].GetUnitCost(false) != bases[s].GetUnitCost(false))
                    throw new InvalidOperationException("Clone stats changed");
            }

            faction = Object.Instantiate(baseFaction);
            if (ReferenceEquals(faction.Entity, baseFaction.Entity))
                throw new InvalidOperationException("Shared faction entity");
            faction.Entity.GUID = factionId;
            faction.Entity.Name = "Uma Chibi";
            faction.Units = clones;
            // index equals the count of non-null factions, which places the new faction after
            // them.
            faction.index = factions.Length;
            faction.m_displayFaction = true;
            // The database maps and templates change only here, after every clone and the faction
            // have been built, so a failure inside the loop leaves them untouched.
            for (int s = 0; s < entries.Length; s++)
            {
                unitMap.Add(ids[s], clones[s]);
                assets.Add(ids[s], clones[s]);
                templates.Add(ids[s], visuals[s]);
            }
            factionMap.Add(factionId, faction);
            assets.Add(factionId, faction);
            registered = true;
            Logger.LogInfo("UMA_FACTION_REGISTERED: " +
                string.Join("; ", entries.Select(e => e.BaseName + " -> " + e.Name).ToArray()));
            // Logs each left-out roster entry with whether its base unit and its model file were
            // found.
            foreach (UmaRoster.Entry skipped in UmaRoster.Entries.Except(entries))
            {
                Logger.LogWarning("UMA_ROSTER_SKIPPED " + skipped.Name + " base=" + skipped.BaseName +
                    " baseFound=" + (find(skipped) != null) +
                    " modelFound=" + File.Exists(Path.Combine(root, skipped.File)));
            }
            // A failure to install voices is caught here, so it does not roll back a faction that
            // is already registered.
            try
            {
                UmaVoiceRuntime.Install(root, ids, files, entries.Select(e => e.Voice).ToArray());
            }
            catch (Exception e)
            {
                Logger.LogWarning("UMA_VOICE_FALLBACK " + e);
            }
        }
        catch
        {
            // Removes every ID whether or not it was added, since Dictionary.Remove on a missing
            // key just returns false. It then disposes the built templates and destroys the
            // clones, and rethrows so Update logs the error and stops.
            foreach (DatabaseID id in ids)
            {
                unitMap.Remove(id);
                assets.Remove(id);
                templates.Remove(id);
            }
            factionMap.Remove(factionId);
            assets.Remove(factionId);
            foreach (UmaVisualTemplate visual in visuals)
                if (visual != null) visual.Dispose();
            foreach (UnitBlueprint clone in clones)
                if (clone != null) Object.Destroy(clone);
            if (faction != null) Object.Destroy(faction);
            throw;
        }
    }
}
