// Stand-in for the game's own types (Landfall.TABS, Landfall.TABS.GameState, DM), for building and
// running the plug-in without the game. A host fills the database and the English table through
// the public members here; Spawn builds a plain rig with no simulation.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Landfall.TABS;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace Landfall.TABS
{
    [Serializable]
    public struct DatabaseID : IEquatable<DatabaseID>
    {
        public readonly int ModID, ID;
        public DatabaseID(int modId, int id) { ModID = modId; ID = id; }
        public bool Equals(DatabaseID other) { return ModID == other.ModID && ID == other.ID; }
        public override bool Equals(object other) { return other is DatabaseID && Equals((DatabaseID)other); }
        public override int GetHashCode() { return ModID * 397 ^ ID; }
        public override string ToString() { return ModID + ":" + ID; }
    }

    [Serializable]
    public class DatabaseEntity
    {
        public DatabaseID GUID;
        public string Name;
        private string m_spriteIconPath;
        private Sprite m_spriteIcon;
        public void SetSpriteIconPath(string path) { m_spriteIconPath = path; }
        public void SetSpriteIcon(Sprite icon) { m_spriteIcon = icon; }
        public Sprite GetSpriteIcon() { return m_spriteIcon; }
    }

    [Serializable]
    public class PropItemData
    {
    }

    public class Holdable : MonoBehaviour
    {
    }

    public class DataHandler : MonoBehaviour
    {
        private GameState.GameStateManager m_gameStateManager = GameState.GameStateManager.Instance;
    }

    public class Unit : MonoBehaviour
    {
        public UnitBlueprint unitBlueprint;
        public DataHandler data;
        public bool dead;
    }

    public class UnitBlueprint : ScriptableObject
    {
        public DatabaseEntity Entity = new DatabaseEntity();
        public float health = 100f, healthMultiplier = 1f;
        public uint Cost;
        public GameObject RightWeapon, LeftWeapon;
        public GameObject[] m_props = new GameObject[0];
        public PropItemData[] m_propData = new PropItemData[0];
        public string UnitDescription;
        private DatabaseID[] m_propDatabaseIds = new DatabaseID[0];
#pragma warning disable CS0169 // Read and written by reflection only, as the game's own is.
        private bool m_isSecret;
#pragma warning restore CS0169

        public uint GetUnitCost(bool withModifiers) { return Cost; }

        // Rig bodies at humanoid places of a unit about 1.8 tall: name, position, collider size
        // (a single number is a sphere radius).
        private static readonly object[][] Bodies =
        {
            new object[] { "Hip", new Vector3(0f, 1f, 0f), new Vector3(.3f, .2f, .2f) },
            new object[] { "Torso", new Vector3(0f, 1.35f, 0f), new Vector3(.3f, .4f, .2f) },
            new object[] { "Head", new Vector3(0f, 1.65f, 0f), .12f },
            new object[] { "Thigh_Left", new Vector3(-.1f, .8f, 0f), .06f },
            new object[] { "Knee_Left", new Vector3(-.1f, .45f, 0f), .06f },
            new object[] { "Thigh_Right", new Vector3(.1f, .8f, 0f), .06f },
            new object[] { "Knee_Right", new Vector3(.1f, .45f, 0f), .06f },
            new object[] { "Hand_Left", new Vector3(-.4f, 1f, .15f), .05f },
            new object[] { "Hand_Right", new Vector3(.4f, 1f, .15f), .05f },
        };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GameObject Spawn(Vector3 position, Quaternion rotation, int team, out Unit unitToSpawn, float sizeMultiplier,
            bool spawnWeapons, bool playSpawnSound, bool isPreview, Transform parent)
        {
            var root = new GameObject(Entity.Name);
            root.transform.SetParent(parent, false);
            root.transform.position = position;
            root.transform.rotation = rotation;
            root.transform.localScale = Vector3.one * sizeMultiplier;
            Unit unit = root.AddComponent<Unit>();
            unit.unitBlueprint = this;
            unit.data = root.AddComponent<DataHandler>();
            var rig = new GameObject("Rigidbodies");
            rig.transform.SetParent(root.transform, false);
            foreach (object[] body in Bodies)
            {
                var part = new GameObject((string)body[0]);
                part.transform.SetParent(rig.transform, false);
                part.transform.localPosition = (Vector3)body[1];
                part.AddComponent<Rigidbody>().isKinematic = true;
                if (body[2] is float) part.AddComponent<SphereCollider>().radius = (float)body[2];
                else part.AddComponent<BoxCollider>().size = (Vector3)body[2];
            }
            var look = new GameObject("Body");
            look.transform.SetParent(root.transform, false);
            look.AddComponent<SkinnedMeshRenderer>();
            if (spawnWeapons && RightWeapon != null) SpawnWeapon(unit, RightWeapon, false);
            if (spawnWeapons && LeftWeapon != null) SpawnWeapon(unit, LeftWeapon, true);
            unitToSpawn = unit;
            return root;
        }

        /// <summary>
        /// A weapon 0.6 long along the hand's forward axis, held by one joint at its grip (the weapon's
        /// origin) to that hand's body.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Holdable SpawnWeapon(Unit unit, GameObject weapon, bool left)
        {
            Transform hand = unit.transform.Find(left ? "Rigidbodies/Hand_Left" : "Rigidbodies/Hand_Right");
            var held = new GameObject(weapon.name);
            held.transform.SetParent(unit.transform, false);
            held.transform.position = hand.position;
            held.transform.rotation = hand.rotation;
            Holdable holdable = held.AddComponent<Holdable>();
            held.AddComponent<Rigidbody>().isKinematic = true;
            var box = held.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 0f, .3f);
            box.size = new Vector3(.04f, .04f, .6f);
            held.AddComponent<MeshRenderer>();
            var joint = held.AddComponent<ConfigurableJoint>();
            joint.anchor = Vector3.zero;
            joint.connectedBody = hand.GetComponent<Rigidbody>();
            return holdable;
        }
    }

    public class Faction : ScriptableObject
    {
        public DatabaseEntity Entity = new DatabaseEntity();
        public UnitBlueprint[] Units = new UnitBlueprint[0];
        public int index;
        public bool m_displayFaction;
    }

    public class LandfallContentDatabase
    {
        private Dictionary<DatabaseID, UnitBlueprint> m_unitBlueprints = new Dictionary<DatabaseID, UnitBlueprint>();
        private Dictionary<DatabaseID, Faction> m_factions = new Dictionary<DatabaseID, Faction>();

        public IEnumerable<UnitBlueprint> GetUnitBlueprints() { return m_unitBlueprints.Values; }
        public IEnumerable<Faction> GetFactions() { return m_factions.Values; }
        public void AddUnit(UnitBlueprint unit) { m_unitBlueprints.Add(unit.Entity.GUID, unit); }
        public void AddFaction(Faction faction) { m_factions.Add(faction.Entity.GUID, faction); }
    }

    public static class Localizer
    {
        public enum Language { LANG_EN_US }

        private static readonly Dictionary<Language, Dictionary<string, string>> languages = new Dictionary<Language, Dictionary<string, string>>();

        public static Dictionary<string, string> GetLanguage(Language language)
        {
            Dictionary<string, string> table;
            return languages.TryGetValue(language, out table) ? table : null;
        }

        public static void SetLanguage(Language language, Dictionary<string, string> table) { languages[language] = table; }
    }

    public class SimpleButton : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPointerEnter(PointerEventData eventData) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPointerExit(PointerEventData eventData) { }
    }

    public class UnitButton : SimpleButton
    {
        public DatabaseID UnitID;
    }

    public class UnitButtonBase : MonoBehaviour
    {
        public UnitBlueprint Blueprint;

        public UnitBlueprint GetUnit() { return Blueprint; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPointerEnter(PointerEventData eventData) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPointerExit(PointerEventData eventData) { }
    }
}

namespace Landfall.TABS.GameState
{
    public enum GameState { PlacementState, BattleState }

    public class GameStateManager
    {
        /// <summary>
        /// The game's one manager; the game sets its state.
        /// </summary>
        public static readonly GameStateManager Instance = new GameStateManager();
        public GameState GameState;
    }
}

namespace DM
{
    public class ContentDatabase
    {
        private static ContentDatabase instance;
        public LandfallContentDatabase LandfallContentDatabase = new LandfallContentDatabase();
        public AssetLoader AssetLoader = new AssetLoader();

        public static ContentDatabase Instance() { return instance; }
        public static void SetInstance(ContentDatabase database) { instance = database; }
    }

    public class AssetLoader
    {
        private Dictionary<DatabaseID, Object> m_nonStreamableAssets = new Dictionary<DatabaseID, Object>();
    }
}
