// One test a job of the plug-in, through the plug-in as the game creates it, then the branches and
// error paths each job rests on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Each test opens its own World in a using block and checks the plug-in mostly through the lines
/// it writes to w.Log, counted with w.Count.
/// </summary>
public sealed class JobTests
{
    [Fact]
    public void Start_InstallsEveryHook()
    {
        using (var w = new World())
        {
            w.Start();
            // The four READY lines must appear in this order with any text between; (.|\n)* is
            // used because . alone does not match a newline.
            Assert.Matches("UMA_CHIBI_CANDIDATE_READY\n(.|\n)*UMA_GUIDE_HOOK_READY\n(.|\n)*UMA_NATIVE_WEAPON_SPAWN_HOOK_READY\n(.|\n)*UMA_IMMEDIATE_SPAWN_HOOK_READY", w.Log);
            // No hook may take a fallback path on a normal start.
            Assert.DoesNotContain("FALLBACK", w.Log);
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Registration_AddsTheFactionAfterTheExistingOnes(bool twoArchers)
    {
        using (var w = new World())
        {
            // A key missing from the English table translates to itself: a second "Archer".
            if (twoArchers) w.Base(1004, "Archer", "Bow");
            // Bases[0] is the base of the first new unit, the Boxer in the log; it gets a health
            // multiplier, a prop and the secret flag so the copies can be checked against them.
            UnitBlueprint boxer = w.Bases[0];
            boxer.healthMultiplier = 1.5f;
            boxer.m_props = new[] { new GameObject("Hat") };
            // m_isSecret is private, so it is set through reflection.
            typeof(UnitBlueprint).GetField("m_isSecret", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(boxer, true);
            Faction f = w.Register();
            // With a second Archer the third pair drops out and the line ends after Mejiro
            // McQueen.
            Assert.Contains("UMA_FACTION_REGISTERED: Boxer -> Tokai Teio; Squire -> Mejiro McQueen" + (twoArchers ? "\n" : "; Archer -> Special Week\n"), w.Log);
            Assert.Equal(twoArchers, w.Log.Contains("UMA_ROSTER_SKIPPED Special Week base=Archer baseFound=False modelFound=True"));
            // The faction takes ID 196260100 and its units the next numbers in order, 196260101
            // onwards.
            Assert.Equal(new DatabaseID(0, 196260100), f.Entity.GUID);
            Assert.Equal(1, f.index);
            // Take(2) when twoArchers: Special Week is skipped, so the faction holds only the
            // first two units.
            Assert.Equal(new[] { "Tokai Teio", "Mejiro McQueen", "Special Week" }.Take(twoArchers ? 2 : 3), f.Units.Select(u => u.Entity.Name));
            Assert.Equal(new[] { 196260101, 196260102, 196260103 }.Take(twoArchers ? 2 : 3), f.Units.Select(u => u.Entity.GUID.ID));
            foreach (UnitBlueprint u in f.Units)
            {
                Assert.Empty(u.m_props);
                Assert.Empty(World.Field<DatabaseID[]>(u, "m_propDatabaseIds"));
                Assert.False(World.Field<bool>(u, "m_isSecret"));
                // Icons come from the 256 by 256 PNGs PackWriter.Folder writes for each pack.
                Assert.Equal(256, u.Entity.GetSpriteIcon().texture.width);
            }
            Assert.StartsWith("东海帝王 / Tokai Teio\n原版 / Native: Boxer\n血量 HP: 90    费用 Cost: 80\n武器 Weapon: 拳套 / Boxing gloves (Boxing Gloves)", f.Units[0].UnitDescription);
            // The base unit is left as it was.
            Assert.Equal("UNIT_LEGACY_LEG_BOXER", boxer.Entity.Name);
            Assert.Equal(1001, boxer.Entity.GUID.ID);
            Assert.Single(boxer.m_props);
            Assert.True(World.Field<bool>(boxer, "m_isSecret"));
            // The total is 6 in both cases: the extra Archer base added for twoArchers takes the
            // place of the skipped third unit.
            Assert.Equal(6, w.Database.LandfallContentDatabase.GetUnitBlueprints().Count());
        }
    }

    [Theory]
    [InlineData("first only", null)]
    [InlineData("taken id", "UMA_REGISTRATION_FAILED")]
    [InlineData("bad second", "UMA_REGISTRATION_FAILED")]
    [InlineData("no packs", "UMA_REGISTRATION_TIMEOUT")]
    public void Registration_WaitsOrStopsWithoutTouchingTheMaps(string setup, string logged)
    {
        using (var w = new World())
        {
            // The cases break registration differently: the second pack missing, both packs
            // missing, a base holding the first unit's ID 196260101, or five bytes in place of a
            // valid second pack.
            string second = Path.Combine(World.Root, "mejiro_mcqueen.umabin");
            if (setup == "first only" || setup == "no packs") File.Delete(second);
            if (setup == "no packs") File.Delete(Path.Combine(World.Root, "tokai_teio.umabin"));
            if (setup == "taken id") w.Base(196260101, "UNIT_TAKEN", "Sword");
            if (setup == "bad second") File.WriteAllBytes(second, new byte[] { 85, 77, 65, 49, 1 });
            int units = w.Database.LandfallContentDatabase.GetUnitBlueprints().Count();
            w.Start();
            // The "no packs" case steps 61 instead of 1 so that its wait runs out and logs
            // UMA_REGISTRATION_TIMEOUT.
            w.Step(setup == "no packs" ? 61f : 1f, .5f);
            Assert.Null(w.Registered);
            // Nothing is added to the blueprint list, nor, below, to the asset loader's private
            // m_nonStreamableAssets map.
            Assert.Equal(units, w.Database.LandfallContentDatabase.GetUnitBlueprints().Count());
            Assert.Empty(World.Field<Dictionary<DatabaseID, UnityEngine.Object>>(w.Database.AssetLoader, "m_nonStreamableAssets"));
            if (logged != null) Assert.Contains(logged, w.Log);
            // Waiting ends when the second pack is there; a stopped registration stays stopped.
            File.WriteAllBytes(second, PackWriter.Write(PackWriter.Chibi()));
            w.Step(1f, .5f);
            // So only "first only" registers here; "no packs" still lacks tokai_teio.umabin.
            Assert.Equal(logged == null, w.Registered != null);
        }
    }

    [Fact]
    public void Binding_PutsTheModelOnASpawnedUnitAndFollowsTheRig()
    {
        using (var w = new World())
        {
            // The model is bound at spawn, as immediate=True in the log shows.
            Unit u = World.Spawn(w.Register().Units[0]);
            Assert.Contains("UMA_VISUAL_BOUND Tokai Teio immediate=True", w.Log);
            // Model nodes appear as n<index>_<name>, so n2_Head is Layout entry 2 under Hip and
            // Chest.
            Transform head = u.transform.Find("UmaChibi/n0_Hip/n1_Chest/n2_Head");
            Vector3 before = head.position;
            // Moving the rig's head .2 along x must carry the model head the same distance after
            // one 1/60 step, checked to four decimals.
            u.transform.Find("Rigidbodies/Head").position += new Vector3(.2f, 0f, 0f);
            w.Step(1f / 60f);
            Assert.Equal(before.x + .2f, head.position.x, 4);
            // The base unit's Body renderer is hidden, its weapon stays visible and the model's
            // M_Body is shown.
            Assert.False(u.transform.Find("Body").GetComponent<Renderer>().enabled);
            Assert.True(u.transform.Find("Boxing_Gloves Weapons_VB").GetComponent<Renderer>().enabled);
            Assert.True(World.Node(u, "M_Body").GetComponent<Renderer>().enabled);
        }
    }

    [Fact]
    public void Binding_LeavesBaseUnitsAndFallsBackOnceOnAMissingRig()
    {
        using (var w = new World())
        {
            // Anchor 8 is Hand_Right in PackWriter.AnchorPaths; pointing it at Rigidbodies/Tail
            // gives a path the spawned unit lacks, so binding fails.
            World.Pack("tokai_teio.umabin", p => p.Anchors[8].Path = "Rigidbodies/Tail");
            Faction f = w.Register();
            // plain is a base unit and must get no model; broken must keep its own body visible
            // with no UmaVisualDriver.
            Unit plain = World.Spawn(w.Bases[1]), broken = World.Spawn(f.Units[0]);
            w.Step(3f);
            Assert.Null(plain.transform.Find("UmaChibi"));
            Assert.Null(broken.transform.Find("UmaChibi"));
            Assert.Null(broken.GetComponent<UmaVisualDriver>());
            Assert.True(broken.transform.Find("Body").GetComponent<Renderer>().enabled);
            // Once at spawn, once by the scan, which then remembers the unit.
            Assert.Equal(2, w.Count("UMA_VISUAL_FALLBACK: Tokai Teio root=Tokai Teio Missing rig Rigidbodies/Tail"));
        }
    }

    /// <summary>
    /// Distance from a hair tip to the head-sphere centre, compared before and after a step.
    /// </summary>
    private static float Gap(Transform tip, Vector3 center) => Vector3.Distance(tip.position, center);

    [Theory]
    [InlineData(5f, true)]
    [InlineData(100f, false)]
    public void Secondary_TurnsAHairTipOutOfTheHeadWithinDistance45(float camera, bool turned)
    {
        using (var w = new World())
        {
            // The camera sits 5 or 100 in front of the unit along -z; only the near one, within
            // the 45 of the test name, should move the tip.
            new GameObject("Camera").AddComponent<Camera>().transform.position = new Vector3(0f, 1.5f, -camera);
            Unit u = World.Spawn(w.Register().Units[0]);
            // The head sphere: the face's centre (0, 1.61, 0) with radius .084.
            Vector3 center = new Vector3(0f, 1.61f, 0f);
            Transform tip = World.Node(u, "Sp_He_Hair_Tip");
            // The offset (0, -.03, -.05) is about .058 from the centre, inside the .084 radius.
            tip.position = center + new Vector3(0f, -.03f, -.05f);
            float before = Gap(tip, center);
            w.Step(1f / 60f);
            // Turned means the gap grew by more than 1 mm in one 1/60 step.
            Assert.Equal(turned, Gap(tip, center) > before + .001f);
        }
    }

    [Fact]
    public void Secondary_TurnsAHairTipAwayFromAHeldWeapon()
    {
        using (var w = new World())
        {
            Unit u = World.Spawn(w.Register().Units[0]);
            Collider weapon = u.transform.Find("Boxing_Gloves Weapons_VB").GetComponent<Collider>();
            Transform tip = World.Node(u, "Sp_He_Hair_Tip");
            // 1 cm above the weapon's top, inside the 2 cm clearance.
            tip.position = new Vector3(.4f, 1.03f, .45f);
            w.Step(1f / 60f);
            // The tip started 1 cm from the weapon; more than 1.05 cm after one step shows it was
            // pushed away.
            Assert.True(Vector3.Distance(weapon.ClosestPoint(tip.position), tip.position) > .0105f);
        }
    }

    [Fact]
    public void Placement_FitsTheGripToThePalmInBattle()
    {
        using (var w = new World())
        {
            // Placement happens only after World.Battle(), as the "placement" case of the next
            // test shows.
            World.Battle();
            Unit u = World.Spawn(w.Register().Units[0]);
            w.Step(.5f);
            // The trailing space keeps the match to exactly hands=1, and the count shows the fit
            // is logged once.
            Assert.Equal(1, w.Count("UMA_PHYSICAL_WEAPON_FIT Tokai Teio Boxing_Gloves Weapons_VB hands=1 "));
            Transform weapon = u.transform.Find("Boxing_Gloves Weapons_VB");
            // After fitting, the weapon lies within 1 cm of the model's Hand_R node.
            Assert.True(Vector3.Distance(weapon.position, World.Node(u, "Hand_R").position) < .01f);
        }
    }

    [Theory]
    [InlineData("placement", null)]
    [InlineData("no pilot", null)]
    [InlineData("loose", "UMA_PHYSICAL_WEAPON_GATE Tokai Teio Boxing_Gloves Weapons_VB waiting for supported kinematic joint graph")]
    public void Placement_HoldsBackBeforeBattleWithoutThePilotOrOnALooseWeapon(string setup, string logged)
    {
        using (var w = new World())
        {
            // "placement" skips World.Battle(), "no pilot" removes the physical_rig_pilot.txt that
            // PackWriter.Folder writes, and "loose" makes the weapon's rigidbody non-kinematic.
            if (setup != "placement") World.Battle();
            if (setup == "no pilot") File.Delete(Path.Combine(World.Root, "physical_rig_pilot.txt"));
            Unit u = World.Spawn(w.Register().Units[0]);
            Transform weapon = u.transform.Find("Boxing_Gloves Weapons_VB");
            if (setup == "loose") weapon.GetComponent<Rigidbody>().isKinematic = false;
            Vector3 before = weapon.position;
            w.Step(1f);
            Assert.DoesNotContain("UMA_PHYSICAL_WEAPON_FIT", w.Log);
            // In every case the weapon stays put and no FIT is logged; only "loose" logs its
            // reason, once.
            Assert.Equal(before, weapon.position);
            if (logged != null) Assert.Equal(1, w.Count(logged));
        }
    }

    [Fact]
    public void Placement_RefusesATwoHandSpanOutOfRange()
    {
        using (var w = new World())
        {
            World.Battle();
            Unit u = World.Spawn(w.Register().Units[0]);
            Holdable held = u.transform.Find("Boxing_Gloves Weapons_VB").GetComponent<Holdable>();
            // A second joint ties the gloves to the rig's Hand_Left with its anchor .1 along z, so
            // they count as held in two hands.
            var second = held.gameObject.AddComponent<ConfigurableJoint>();
            second.anchor = new Vector3(0f, 0f, .1f);
            second.connectedBody = u.transform.Find("Rigidbodies/Hand_Left").GetComponent<Rigidbody>();
            Vector3 before = held.transform.position;
            UmaModelPack pack = UmaModelPack.Load(Path.Combine(World.Root, "tokai_teio.umabin"));
            // The placement is built directly from the unit's parts and the pack file, so Update
            // can be called once outside the frame loop.
            var placement = new NativeWeaponPlacement(u, u.transform.Find("UmaChibi"), u.transform.Find("Rigidbodies/Head"),
                u.transform.Find("Rigidbodies/Torso"), u.transform.Find("Rigidbodies/Hip"), pack);
            // The same Holdable is passed for both hands, with the model's Hand_L and Hand_R,
            // which Layout puts .72 apart in x.
            placement.Update(held, held, World.Node(u, "Hand_L"), World.Node(u, "Hand_R"));
            Assert.Contains("UMA_PHYSICAL_WEAPON_GATE Tokai Teio Boxing_Gloves Weapons_VB dual hand span incompatible", w.Log);
            // A refused span leaves position and scale untouched.
            Assert.Equal(before, held.transform.position);
            Assert.Equal(Vector3.one, held.transform.localScale);
        }
    }

    [Fact]
    public void Tooltip_DrawsOnRepaintOnlyAndClearsOnExit()
    {
        using (var w = new World())
        {
            Faction f = w.Register();
            var button = new GameObject("Unit button").AddComponent<UnitButton>();
            button.UnitID = f.Units[0].Entity.GUID;
            button.OnPointerEnter(new PointerEventData());
            w.Step(1f / 60f);
            Assert.Contains("UMA_GUIDE_HOVER Tokai Teio", w.Log);
            // One hover and one step give exactly one GUI.Label line.
            Assert.Equal(1, w.Count("GUI.Label"));
            Assert.Contains("): 东海帝王 / Tokai Teio\n原版 / Native: Boxer", w.Log);
            button.OnPointerExit(new PointerEventData());
            w.Step(1f / 60f);
            // After exit a further step adds no label, so the count stays 1.
            Assert.Equal(1, w.Count("GUI.Label"));
        }
    }

    [Theory]
    [InlineData(false, false, 0)]
    [InlineData(true, true, 1)]
    [InlineData(true, false, 0)]
    public void Tooltip_ShowsOnlyRosterUnits(bool browser, bool roster, int labels)
    {
        using (var w = new World())
        {
            // Roster cases take the second new unit; the others take Bases[1], with the faction
            // still registered, so a hover on a base unit has no roster entry to show.
            UnitBlueprint unit = roster ? w.Register().Units[1] : w.Bases[1];
            if (!roster) w.Register();
            // The browser's UnitButtonBase is given a blueprint, the unit button a GUID; only a
            // roster unit through the browser gets a label.
            if (browser)
            {
                var button = new GameObject("Browser button").AddComponent<UnitButtonBase>();
                button.Blueprint = unit;
                button.OnPointerEnter(new PointerEventData());
            }
            else
            {
                var button = new GameObject("Unit button").AddComponent<UnitButton>();
                button.UnitID = unit.Entity.GUID;
                button.OnPointerEnter(new PointerEventData());
            }
            w.Step(1f / 60f);
            Assert.Equal(labels, w.Count("GUI.Label"));
        }
    }

    [Fact]
    public void Icons_OfAWrongSizeFallBackAndRegistrationStands()
    {
        using (var w = new World())
        {
            // A 128 by 128 icon replaces the 256 by 256 one for Tokai Teio only.
            File.WriteAllBytes(Path.Combine(World.Root, "icons", "tokai_teio.png"), PackWriter.Png(128, 128));
            Faction f = w.Register();
            Assert.Contains("UMA_ICON_FALLBACK Tokai Teio Icon decode", w.Log);
            Assert.Null(f.Units[0].Entity.GetSpriteIcon());
            // The other units' icons still load, and registration goes on.
            Assert.NotNull(f.Units[1].Entity.GetSpriteIcon());
        }
    }

    [Fact]
    public void Voices_PlayWhenTheUnitIsBound()
    {
        using (var w = new World())
        {
            Faction f = w.Register();
            // One voice is ready, as PackWriter.Folder writes only voices/tokai_teio.wav.
            Assert.Contains("UMA_VOICE_READY 1", w.Log);
            // Mejiro McQueen has no voice, so its spawn plays nothing; Tokai Teio's spawn plays
            // and adds an AudioSource.
            World.Spawn(f.Units[1]);
            Assert.DoesNotContain("UMA_VOICE_PLAY", w.Log);
            Unit u = World.Spawn(f.Units[0]);
            Assert.Contains("UMA_VOICE_PLAY tokai_teio", w.Log);
            Assert.NotNull(u.GetComponent<AudioSource>());
        }
    }

    [Fact]
    public void Voices_OfAnotherFormatFallBackAndTheFactionStays()
    {
        using (var w = new World())
        {
            string voice = Path.Combine(World.Root, "voices", "tokai_teio.wav");
            byte[] wav = File.ReadAllBytes(voice);
            // Bits per sample 8 instead of 16.
            wav[34] = 8;
            File.WriteAllBytes(voice, wav);
            Faction f = w.Register();
            // The changed header is reported as InvalidDataException, and the faction is still
            // made.
            Assert.Contains("UMA_VOICE_FALLBACK System.IO.InvalidDataException", w.Log);
            Assert.NotNull(f);
            World.Spawn(f.Units[0]);
            Assert.DoesNotContain("UMA_VOICE_PLAY", w.Log);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Rendering_ProbesShadersAndSetsUpSoftOrPlainMaterials(bool soft)
    {
        using (var w = new World())
        {
            // Without light_profile.txt the plain materials are used, with _Stage 0 and no vertex
            // colours.
            if (!soft) File.Delete(Path.Combine(World.Root, "light_profile.txt"));
            Unit u = World.Spawn(w.Register().Units[0]);
            Assert.Contains("UMA_SHADER_PROBE opaque=Unlit/Texture transparent=Unlit/Transparent", w.Log);
            // The probe result is also written as a file in the plug-in folder.
            Assert.Equal("opaque=Unlit/Texture\ntransparent=Unlit/Transparent\n", File.ReadAllText(Path.Combine(World.Root, "official_shader_probe.result.txt")));
            var body = World.Node(u, "M_Body").GetComponent<SkinnedMeshRenderer>();
            var hair = World.Node(u, "M_Hair").GetComponent<SkinnedMeshRenderer>();
            Material face = World.Node(u, "M_Face").GetComponent<MeshRenderer>().sharedMaterial;
            Material brows = World.Node(u, "M_Mayu").GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Equal(soft ? 1f : 0f, body.sharedMaterial.GetFloat("_Stage"));
            Assert.Equal(soft ? 1f : 0f, hair.sharedMaterial.GetFloat("_Stage"));
            // The face keeps _Stage 0 and no vertex colours in both modes; only body and hair
            // change.
            Assert.Equal(0f, face.GetFloat("_Stage"));
            Assert.Equal(soft, body.sharedMesh.colors != null);
            Assert.Null(World.Node(u, "M_Face").GetComponent<MeshFilter>().sharedMesh.colors);
            // Only the transparent brows, on the Mayu material, get a cutoff of .5.
            Assert.Equal(new[] { 0f, 0f, .5f }, new[] { body.sharedMaterial.GetFloat("_Cutoff"), face.GetFloat("_Cutoff"), brows.GetFloat("_Cutoff") });
            Assert.Equal("Unlit/Transparent", brows.shader.name);
            // 12 bones, one per entry of PackWriter.JointNodes.
            Assert.Equal(12, body.bones.Length);
            if (!soft) return;
            // Back faces (0, 0, -1) are fully shadowed: red .91 on the body, deepened to .793 on hair.
            Assert.Equal(.91f, body.sharedMesh.colors.Min(c => c.r), 3);
            Assert.Equal(.793f, hair.sharedMesh.colors.Min(c => c.r), 3);
            // The box corner's three face normals smooth to (.577, .577, .577) in UV channel 3.
            var outline = new List<Vector3>();
            body.sharedMesh.GetUVs(3, outline);
            Assert.All(outline, n => Assert.Equal(.57735f, Math.Abs(n.x), 4));
        }
    }

    [Fact]
    public void Rendering_ZeroOutlineNormalFallsBackAndStillRegisters()
    {
        using (var w = new World())
        {
            // Meshes[3] is the brows, a single +z face, so zeroing the z of its first normal
            // leaves a zero normal.
            World.Pack("tokai_teio.umabin", p => p.Meshes[3].Normals[2] = 0f);
            Unit u = World.Spawn(w.Register().Units[0]);
            Assert.Contains("UMA_OUTLINE_FALLBACK tokai_teio.umabin Zero outline normal in tokai_teio.umabin mesh M_Mayu", w.Log);
            var outline = new List<Vector3>();
            World.Node(u, "M_Body").GetComponent<SkinnedMeshRenderer>().sharedMesh.GetUVs(3, outline);
            // The fallback drops outline data for the whole pack, so the body has none either.
            Assert.Empty(outline);
        }
    }

    [Fact]
    public void Quality_IsLoggedAfterThreeSecondsOfFrames()
    {
        using (var w = new World())
        {
            World.Spawn(w.Register().Units[0]);
            w.Step(3.5f);
            // Only the last UMA_QUALITY line is read; with one unit spawned peakUnits is 1, and
            // gripSamples must not be 0.
            Match last = Regex.Matches(w.Log, "UMA_QUALITY frames=\\d+ peakUnits=(\\d+) .* gripSamples=(\\d+) ").Last();
            Assert.Equal("1", last.Groups[1].Value);
            Assert.NotEqual("0", last.Groups[2].Value);
        }
    }
}
