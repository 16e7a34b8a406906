/*
 * Keeps hair, skirt and tail bones from sinking into the body by testing each bone's tip against
 * capsules built from the body skeleton. The constructor builds the capsules and per-bone links
 * once and records how deep each tip already sits in its rest pose. Update then rotates each bone
 * a bounded step away from its deepest capsule, and undoes the step when QualityPolicy.Accept
 * rejects the new distance. Capsules hold transforms and local offsets, so their ends are
 * recomputed from the live skeleton on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.Rendering;
using DM;

internal sealed class SecondaryCollision
{
    /// <summary>
    /// A segment between a point on A and a point on B, each given as a local offset. When A and B
    /// are the same bone with the same offset, the capsule is a sphere.
    /// </summary>
    private sealed class Capsule
    {
        internal Transform A, B;
        internal Vector3 OffsetA, OffsetB;
        internal float Radius;
        internal Vector3 P => A.TransformPoint(OffsetA);
        internal Vector3 Q => B.TransformPoint(OffsetB);
    }

    private sealed class Link
    {
        internal Transform Bone, Tip;
        internal Capsule[] Against;
        /// <summary>
        /// Holds one value for each capsule in Against, in the same order: the tip depth tolerated
        /// for that capsule.
        /// </summary>
        internal float[] Allowed;
        internal float MaxAngle;
    }

    private readonly List<Link> links = new List<Link>();

    internal int Count => links.Count;

    /// <summary>
    /// Offsets stay zero, so the ends sit at the bone origins. The radius is a fraction of the
    /// bone's current length.
    /// </summary>
    private static Capsule Segment(Transform a, Transform b, float ratio) => new Capsule
    {
        A = a,
        B = b,
        Radius = Vector3.Distance(a.position, b.position) * ratio,
    };

    private static Vector3 Closest(Capsule c, Vector3 p)
    {
        var a = c.P;
        var b = c.Q;
        return Vector3.Lerp(a, b, QualityPolicy.SegmentT(p.x, p.y, p.z, a.x, a.y, a.z, b.x, b.y, b.z));
    }

    internal SecondaryCollision(UmaModelPack p, Dictionary<string, Transform> nodes,
        Transform root, Transform[] source)
    {
        // Anchor i's node name maps to source[i], so source must follow the order of p.Anchors. A
        // repeated name makes Add throw, and a missing Head, Hip, Chest, Thigh or Knee name makes
        // the lookups below throw.
        var bonesByName = new Dictionary<string, Transform>();
        for (int i = 0; i < p.Anchors.Length; i++)
            bonesByName.Add(p.Nodes[p.Anchors[i].Node].Name, source[i]);
        var head = bonesByName["Head"];
        var face = p.Meshes.First(m => p.Nodes[m.Node].Name.StartsWith("M_Face", StringComparison.Ordinal));

        var min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        var max = -min;
        // Positions are packed as x, y, z floats, so stepping by three visits each vertex of the
        // M_Face mesh once to build its local bounding box.
        for (int i = 0; i < face.Positions.Length; i += 3)
        {
            Vector3 v = UmaVisualTemplate.V(face.Positions, i);
            min = Vector3.Min(min, v);
            max = Vector3.Max(max, v);
        }
        // The box centre is taken from root space to world space and then into the head's local
        // space, so the sphere moves with the head.
        var center = root.TransformPoint((min + max) * .5f);
        Vector3 offset = head.InverseTransformPoint(center);
        // The radius is .42 of the smaller of the box's width and depth, scaled by the root's x
        // scale. A box 0.2 wide and 0.18 deep at scale 1 gives 0.0756.
        float radius = Mathf.Min(max.x - min.x, max.z - min.z) * .42f *
            Mathf.Abs(root.lossyScale.x);
        var headCapsule = new Capsule { A = head, B = head, OffsetA = offset, OffsetB = offset, Radius = radius };

        var hairEnvironment = new[]
        {
            headCapsule,
            Segment(bonesByName["Hip"], bonesByName["Chest"], .42f),
        };
        var skirtEnvironment = new[]
        {
            Segment(bonesByName["Thigh_L"], bonesByName["Knee_L"], .27f),
            Segment(bonesByName["Thigh_R"], bonesByName["Knee_R"], .27f),
        };
        var tailEnvironment = new[]
        {
            hairEnvironment[1],
            skirtEnvironment[0],
            skirtEnvironment[1],
        };

        foreach (var joint in p.Joints)
        {
            int node = joint.Node;
            string name = p.Nodes[node].Name;
            Capsule[] against;
            if (name.StartsWith("Sp_He_Hair", StringComparison.Ordinal))
                against = hairEnvironment;
            else if (name.StartsWith("Sp_Hi_MSkirt", StringComparison.Ordinal))
                against = skirtEnvironment;
            else if (name.StartsWith("Sp_Hi_Tail", StringComparison.Ordinal))
                against = tailEnvironment;
            else
                continue;

            Transform bone = nodes["n" + node + "_" + name];
            Transform tip = null;
            float bestLength = 0f;
            // The tip is the farthest child at a nonzero distance. A bone with no such child gets
            // no link.
            for (int i = 0; i < bone.childCount; i++)
            {
                Transform child = bone.GetChild(i);
                float length = (child.position - bone.position).sqrMagnitude;
                if (length > bestLength && length > 0.000001f)
                {
                    tip = child;
                    bestLength = length;
                }
            }
            if (tip == null) continue;
            // Allowed records how deep the tip already sits inside each capsule when the link is
            // built, plus a margin of 0.003 times the root scale. This keeps a rest-pose overlap
            // from being pushed out.
            float[] allowed = against.Select(c => Mathf.Max(0f,
                c.Radius - Vector3.Distance(tip.position, Closest(c, tip.position))) +
                0.003f * Mathf.Abs(root.lossyScale.x)).ToArray();
            links.Add(new Link
            {
                Bone = bone,
                Tip = tip,
                Against = against,
                Allowed = allowed,
                MaxAngle = name.StartsWith("Sp_Hi_MSkirt", StringComparison.Ordinal) ? 7f : 10f,
            });
        }
    }

    internal void AvoidWeapons(WeaponClearance weapons)
    {
        // Hands every link's bone and tip to the weapon clearance with a limit of 6.
        foreach (Link link in links) weapons.Correct(link.Bone, link.Tip, 6f);
    }

    internal void Update(float distance)
    {
        // Nothing is corrected beyond a distance of 45.
        if (distance > 45f) return;
        foreach (Link link in links)
        {
            Vector3 tip = link.Tip.position;
            float worst = 0f;
            Capsule worstCapsule = null;
            Vector3 closest = Vector3.zero;
            for (int i = 0; i < link.Against.Length; i++)
            {
                Capsule c = link.Against[i];
                Vector3 nearest = Closest(c, tip);
                float depth = QualityPolicy.Penetration(c.Radius,
                    Vector3.Distance(nearest, tip), link.Allowed[i]);
                if (depth > worst)
                {
                    worst = depth;
                    worstCapsule = c;
                    closest = nearest;
                }
            }
            // Each call handles only the capsule with the greatest depth. A depth under 1e-5, or a
            // tip lying on the capsule axis, leaves the bone alone.
            if (worstCapsule == null || worst < 0.00001f) continue;
            Vector3 away = tip - closest;
            if (away.sqrMagnitude < 0.000000001f) continue;
            Vector3 from = tip - link.Bone.position;
            // The target is the tip pushed outward by the depth. The rotation that turns the
            // bone-to-tip vector onto the target is capped at MaxAngle degrees and applied on top
            // of the current world rotation.
            Vector3 to = tip + away.normalized * worst - link.Bone.position;
            if (from.sqrMagnitude < 0.000000001f || to.sqrMagnitude < 0.000000001f) continue;
            Quaternion before = link.Bone.rotation;
            float oldDistance = Vector3.Distance(tip, closest);
            link.Bone.rotation = Quaternion.RotateTowards(Quaternion.identity,
                Quaternion.FromToRotation(from, to), link.MaxAngle) * before;
            // Tip is read again after the rotation, since the child's world position follows it.
            // Accept receives negated distances, and a rejected step restores the saved rotation.
            float newDistance = Vector3.Distance(link.Tip.position, Closest(worstCapsule, link.Tip.position));
            if (!QualityPolicy.Accept(-oldDistance, -newDistance))
                link.Bone.rotation = before;
            else
                UmaQualityDiagnostics.Collision();
        }
    }
}
