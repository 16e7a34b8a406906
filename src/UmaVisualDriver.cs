using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Landfall.TABS;
using UnityEngine;

internal static class PhysicalRigPilot
{
    internal static bool Enabled;

    /// <summary>
    /// Physical weapon placement is on only while physical_rig_pilot.txt stands beside the plug-in.
    /// </summary>
    internal static void Configure(string root)
    {
        Enabled = File.Exists(Path.Combine(root, "physical_rig_pilot.txt"));
    }
}

/// <summary>
/// Puts a character's model on one unit and keeps it on the unit's rig every frame.
/// </summary>
internal sealed class UmaVisualDriver : MonoBehaviour
{
    private Unit unit;
    private Transform root, leftPalm, rightPalm;
    private Transform[] anchors, sources;
    private Vector3[] anchorPositions;
    private Quaternion[] anchorRotations;
    private SecondaryCollision collision;
    private NativeWeaponPlacement placement;
    // The held weapons' colliders, searched again only when the held pair changes.
    private Holdable clearedLeft, clearedRight;
    private Collider[] weapons = new Collider[0];

    /// <summary>
    /// Throws on any failure, after removing what it built, so the unit keeps its own look.
    /// </summary>
    internal void Bind(Unit unit, UmaVisualTemplate template)
    {
        UmaModelPack pack = template.Pack;
        var found = new Transform[pack.Anchors.Length];
        for (int i = 0; i < found.Length; i++)
        {
            found[i] = unit.transform.Find(pack.Anchors[i].Path);
            if (found[i] == null) throw new InvalidOperationException("Missing rig " + pack.Anchors[i].Path);
        }
        // Pack space is unit space, so the model's root sits on the unit at identity.
        var model = new GameObject("UmaChibi");
        try
        {
            model.transform.SetParent(unit.transform, false);
            var nodes = new Transform[pack.Nodes.Length];
            var byName = new Dictionary<string, Transform>();
            // Parents may point forward, so every node exists before any is parented.
            for (int i = 0; i < nodes.Length; i++)
            {
                nodes[i] = new GameObject("n" + i + "_" + pack.Nodes[i].Name).transform;
                byName.Add(nodes[i].name, nodes[i]);
            }
            for (int i = 0; i < nodes.Length; i++)
            {
                UmaModelPack.Node n = pack.Nodes[i];
                nodes[i].SetParent(n.Parent < 0 ? model.transform : nodes[n.Parent], false);
                nodes[i].localPosition = UmaVisualTemplate.V(n.P, 0);
                nodes[i].localRotation = new Quaternion(n.Q[0], n.Q[1], n.Q[2], n.Q[3]);
                nodes[i].localScale = UmaVisualTemplate.V(n.S, 0);
            }
            for (int i = 0; i < pack.Meshes.Length; i++)
            {
                GameObject holder = nodes[pack.Meshes[i].Node].gameObject;
                if (pack.Meshes[i].Skinned)
                {
                    var skin = holder.AddComponent<SkinnedMeshRenderer>();
                    skin.sharedMesh = template.Meshes[i];
                    skin.sharedMaterial = template.Materials[i];
                    skin.bones = pack.Joints.Select(j => nodes[j.Node]).ToArray();
                }
                else
                {
                    holder.AddComponent<MeshFilter>().sharedMesh = template.Meshes[i];
                    holder.AddComponent<MeshRenderer>().sharedMaterial = template.Materials[i];
                }
            }
            // Anchors are kept in parent-first order, so a parent's move never undoes its child's.
            int[] order = Enumerable.Range(0, found.Length).OrderBy(i => Depth(pack, pack.Anchors[i].Node)).ToArray();
            anchors = order.Select(i => nodes[pack.Anchors[i].Node]).ToArray();
            sources = order.Select(i => found[i]).ToArray();
            anchorPositions = anchors.Select((a, i) => sources[i].InverseTransformPoint(a.position)).ToArray();
            anchorRotations = anchors.Select((a, i) => Quaternion.Inverse(sources[i].rotation) * a.rotation).ToArray();
            Func<string, Transform> source = name => found[Array.FindIndex(pack.Anchors, a => pack.Nodes[a.Node].Name == name)];
            Func<string, Transform> node = name =>
            {
                int i = Array.FindIndex(pack.Nodes, n => n.Name == name);
                return i < 0 ? null : nodes[i];
            };
            collision = new SecondaryCollision(pack, byName, model.transform, found);
            if (PhysicalRigPilot.Enabled)
                placement = new NativeWeaponPlacement(unit, model.transform, source("Head"), source("Chest"), source("Hip"), pack);
            leftPalm = node("Hand_L");
            rightPalm = node("Hand_R");
        }
        catch
        {
            Destroy(model);
            throw;
        }
        this.unit = unit;
        root = model.transform;
        // Held weapons keep their own look; everything else of the unit gives way to the model.
        foreach (Renderer r in unit.GetComponentsInChildren<Renderer>(true))
            if (!r.transform.IsChildOf(root) && r.GetComponentInParent<Holdable>() == null) r.enabled = false;
        UmaVoiceRuntime.Play(unit);
    }

    private static int Depth(UmaModelPack pack, int node)
    {
        int depth = 0;
        for (int at = pack.Nodes[node].Parent; at >= 0; at = pack.Nodes[at].Parent) depth++;
        return depth;
    }

    private float Gap(Holdable held, bool left, Transform palm)
    {
        ConfigurableJoint joint = NativeGripAudit.Joint(unit, held, left);
        // NaN is dropped by Grip, so a hand with no joint adds no sample.
        return joint == null || palm == null ? float.NaN : Vector3.Distance(palm.position, joint.transform.TransformPoint(joint.anchor));
    }

    private void LateUpdate()
    {
        long start = UmaQualityDiagnostics.Begin();
        for (int i = 0; i < anchors.Length; i++)
        {
            anchors[i].position = sources[i].TransformPoint(anchorPositions[i]);
            anchors[i].rotation = sources[i].rotation * anchorRotations[i];
        }
        Holdable left = NativeWeaponSpawn.Held(unit, true), right = NativeWeaponSpawn.Held(unit, false);
        if (placement != null)
        {
            float leftBefore = Gap(left, true, leftPalm), rightBefore = Gap(right, false, rightPalm);
            placement.Update(left, right, leftPalm, rightPalm);
            if (left != null) UmaQualityDiagnostics.Grip(leftBefore, Gap(left, true, leftPalm));
            if (right != null) UmaQualityDiagnostics.Grip(rightBefore, Gap(right, false, rightPalm));
        }
        Camera view = Camera.main;
        collision.Update(view == null ? 0f : Vector3.Distance(view.transform.position, root.position));
        if (left != clearedLeft || right != clearedRight)
        {
            clearedLeft = left;
            clearedRight = right;
            weapons = new[] { left, right }.Where(h => h != null).Distinct()
                .SelectMany(h => h.GetComponentsInChildren<Collider>(true)).ToArray();
        }
        if (weapons.Length > 0) collision.AvoidWeapons(new WeaponClearance(weapons, .02f * Mathf.Abs(root.lossyScale.x)));
        UmaQualityDiagnostics.End(start);
    }
}
