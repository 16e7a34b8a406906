/*
 * Moves a held weapon during battle so its joint anchors sit on the unit's palm transforms,
 * sometimes also scaling it. It keeps the new pose only when a policy accepts the joint error,
 * grip error and body overlap. The constructor measures a face sphere from the M_Face mesh and a
 * rest height from skinned vertex heights, and collects the Head, Torso and Hip colliders. Update
 * runs at most every 0.1 s of unscaled time and passes each hand's weapon to TryFit. Any rejected
 * or failed attempt restores the weapon's scale, position and connected anchors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using GameState = Landfall.TABS.GameState;

internal sealed class NativeWeaponPlacement {
    private readonly Unit unit; private readonly Transform root, head, chest, hip;
    private readonly Vector3 faceLocal;
    private readonly float faceRadius;
    private readonly float restHeight;
    private readonly Collider[] bodyColliders;
    /// <summary>
    /// Holdables that TryFit has finished with. Early exits for a missing joint or palm, an
    /// unsupported graph or a non-finite palm do not add to it, so those weapons are tried again
    /// later.
    /// </summary>
    private readonly HashSet<Holdable> attempted = new HashSet<Holdable>();
    /// <summary>
    /// Reasons already logged, so LogOnce prints each distinct message once per instance.
    /// </summary>
    private readonly HashSet<string> reported = new HashSet<string>();
    /// <summary>
    /// Unscaled time before which Update returns at once.
    /// </summary>
    private float retry;

    internal NativeWeaponPlacement(Unit u, Transform r, Transform h, Transform c, Transform i, UmaModelPack p) {
        unit = u; root = r; head = h; chest = c; hip = i;
        // First throws if no mesh's node name starts with M_Face.
        UmaModelPack.Mesh f = p.Meshes.First(
            m => p.Nodes[m.Node].Name.StartsWith("M_Face", StringComparison.Ordinal));
        // Positions is a flat x,y,z array, so the bounds start as a zero-size box at the first
        // vertex and grow by each later triple.
        var b = new Bounds(UmaVisualTemplate.V(f.Positions, 0), Vector3.zero);
        for (int i2 = 3; i2 < f.Positions.Length; i2 += 3) b.Encapsulate(UmaVisualTemplate.V(f.Positions, i2));
        // The bounds centre is in root space, so it is moved to world space and then into head
        // space, letting the sphere follow the head.
        faceLocal = head.InverseTransformPoint(root.TransformPoint(b.center));
        // For example, extents (0.1, 0.12, 0.09) at root x scale 1 give a radius of 0.12 × 0.88 =
        // 0.1056.
        faceRadius = Mathf.Max(b.extents.x, Mathf.Max(b.extents.y, b.extents.z)) * Mathf.Abs(root.lossyScale.x) * 0.88f;
        // Index k % 3 == 1 keeps only y values. Max and Min throw if no skinned mesh has vertices.
        float[] heights = p.Meshes.Where(m => m.Skinned)
            .SelectMany(m => m.Positions.Where((v, k) => k % 3 == 1)).ToArray();
        restHeight = (heights.Max() - heights.Min()) * Mathf.Abs(root.lossyScale.y);
        // Inactive colliders are included too, and a collider is kept only if its rigidbody is
        // named Head, Torso or Hip and its shape passes Supported.
        bodyColliders = u.GetComponentsInChildren<Collider>(true).Where(
            x => x.attachedRigidbody != null &&
                 Array.Exists(new[] { "Head", "Torso", "Hip" }, s => x.attachedRigidbody.name == s) &&
                 Supported(x)).ToArray();
    }

    /// <summary>
    /// The same shape rule applies to both weapon and body colliders, and a MeshCollider counts
    /// only when it is convex.
    /// </summary>
    private static bool Supported(Collider c) {
        return c is SphereCollider || c is BoxCollider || c is CapsuleCollider ||
               (c is MeshCollider mesh && mesh.convex);
    }
    /// <summary>
    /// The field is private, so it is read by reflection, and a null result makes InBattle report
    /// false.
    /// </summary>
    private static readonly System.Reflection.FieldInfo State =
        typeof(DataHandler).GetField("m_gameStateManager", System.Reflection.BindingFlags.Instance |
                                                           System.Reflection.BindingFlags.NonPublic);
    private bool InBattle() {
        DataHandler d = unit.data;
        if (d == null || State == null) return false;
        var g = State.GetValue(d) as GameState.GameStateManager;
        return g != null && g.GameState == GameState.GameState.BattleState;
    }

    /// <summary>
    /// A NaN or infinite component makes sqrMagnitude NaN or infinite, so one check covers all
    /// three axes.
    /// </summary>
    private static bool Finite(Vector3 v) { return !float.IsNaN(v.sqrMagnitude) && !float.IsInfinity(v.sqrMagnitude); }
    private void LogOnce(string reason) {
        if (reported.Add(reason)) Debug.Log("UMA_PHYSICAL_WEAPON_GATE " + unit.unitBlueprint.Entity.Name + " " + reason);
    }
    /// <summary>
    /// ClosestPoint returns p itself when p is inside the collider, giving the full radius. A
    /// collider farther than the radius gives 0.
    /// </summary>
    private static float VisualOverlap(Collider c, Vector3 p, float radius) {
        return Mathf.Max(0f, radius - Vector3.Distance(c.ClosestPoint(p), p));
    }
    /// <summary>
    /// Returns the deepest intrusion of any active, non-trigger weapon collider into a body
    /// collider, the face sphere or a torso sphere.
    /// </summary>
    private float Overlap(Collider[] weapon) {
        float maximum = 0f;
        foreach (var c in weapon) {
            if (c == null || !c.enabled || c.isTrigger || !c.gameObject.activeInHierarchy) continue;
            foreach (var b in bodyColliders) {
                if (b == null || !b.enabled || b.isTrigger || !b.gameObject.activeInHierarchy) continue;
                Vector3 normal; float distance;
                if (Physics.ComputePenetration(c, c.transform.position, c.transform.rotation,
                        b, b.transform.position, b.transform.rotation, out normal, out distance))
                    maximum = Mathf.Max(maximum, distance);
            }
            maximum = Mathf.Max(maximum, VisualOverlap(c, head.TransformPoint(faceLocal), faceRadius));
            // The spheres sit at hip, hip–chest midpoint and chest, with radius 8.5% of rest
            // height; a rest height of 1.8 gives 0.153.
            for (int i = 0; i < 3; i++)
                maximum = Mathf.Max(maximum, VisualOverlap(c, Vector3.Lerp(hip.position, chest.position, i * .5f), restHeight * .085f));
        }
        return maximum;
    }

    internal void Update(Holdable left, Holdable right, Transform lp, Transform rp) {
        if (unit == null || unit.dead || Time.unscaledTime < retry) return;
        // The timer advances before the battle check, so polling outside battle is throttled too.
        retry = Time.unscaledTime + .1f; if (!InBattle()) return;
        // One holdable in both hands is fitted once with two joints; left comes first so joints
        // and palms share an index.
        if (left != null && left == right) {
            TryFit(left, new[] { NativeGripAudit.Joint(unit, left, true), NativeGripAudit.Joint(unit, right, false) }, new[] { lp, rp });
        } else {
            if (left != null) TryFit(left, new[] { NativeGripAudit.Joint(unit, left, true) }, new[] { lp });
            if (right != null) TryFit(right, new[] { NativeGripAudit.Joint(unit, right, false) }, new[] { rp });
        }
    }

    private void TryFit(Holdable held, ConfigurableJoint[] joints, Transform[] palms) {
        if (attempted.Contains(held) || Array.Exists(joints, j => j == null || j.connectedBody == null) ||
            Array.Exists(palms, p => p == null)) return;
        Rigidbody rb = held.GetComponent<Rigidbody>();
        // The graph is accepted only if the weapon has one rigidbody, every joint is on it and
        // connects into the unit, the joints are distinct, and the weapon has no other joints.
        bool graph = rb != null && Array.TrueForAll(joints, j => j.transform == held.transform && j.connectedBody.transform.IsChildOf(unit.transform)) &&
            joints.Distinct().Count() == joints.Length &&
            held.GetComponents<Joint>().Length == joints.Length && held.GetComponentsInChildren<Rigidbody>(true).Length == 1;
        bool supported = graph && rb.isKinematic && Array.TrueForAll(joints, j => j.connectedBody.isKinematic);
        if (!WeaponPlacementPolicy.Physical(true, supported, graph, joints.Length, 0f, restHeight)) {
            LogOnce(held.name + " waiting for supported kinematic joint graph"); return;
        }
        // Only colliders moving with the weapon's own rigidbody are measured.
        Collider[] weapon = held.GetComponentsInChildren<Collider>(true).Where(
            c => c.attachedRigidbody == rb && c.enabled && !c.isTrigger).ToArray();
        if (weapon.Length == 0 || Array.Exists(weapon, c => !Supported(c))) {
            attempted.Add(held); LogOnce(held.name + " unsupported collision shape"); return;
        }
        Transform t = rb.transform; Vector3 originalPosition = t.position, originalScale = t.localScale;
        Vector3[] old = joints.Select(j => j.connectedAnchor).ToArray();
        bool[] autoAnchor = joints.Select(j => j.autoConfigureConnectedAnchor).ToArray();
        Vector3[] desired = palms.Select(p => p.position).ToArray();
        if (Array.Exists(desired, v => !Finite(v))) return;
        // This is the largest anchor-to-palm distance. Under 1 cm the weapon already fits and is
        // marked done.
        float span = joints.Select((j, i) => Vector3.Distance(j.transform.TransformPoint(j.anchor), desired[i])).Max();
        if (span < .01f) { attempted.Add(held); return; }
        // Syncing first lets the baseline overlap see current poses.
        Physics.SyncTransforms();
        // Adding here makes every later outcome final for this holdable.
        float current = Overlap(weapon); attempted.Add(held);
        bool accepted = false;
        try {
            // Scales tried in order for a one-hand fit.
            float[] candidates = new[] { 1f, .8f, .65f };
            if (joints.Length == 2) {
                // The hand palms and the authored anchors fix the two local rigid
                // points. Their length ratio is the scale that closes the two-hand span.
                Vector3 localSpan = t.TransformPoint(joints[1].anchor) - t.TransformPoint(joints[0].anchor);
                Vector3 desiredSpan = desired[1] - desired[0];
                if (localSpan.sqrMagnitude < 1e-6f || desiredSpan.sqrMagnitude < 1e-6f) return;
                // This projects the desired span onto the local span; a 0.5 m local span and a 0.4
                // m desired span in the same direction give 0.8.
                float ratio = Vector3.Dot(desiredSpan, localSpan) / localSpan.sqrMagnitude;
                // Returning here still runs the finally block, which restores the untouched state.
                if (ratio < .5f || ratio > 1.05f) { LogOnce(held.name + " dual hand span incompatible"); return; }
                candidates = new[] { ratio };
            }
            foreach (float factor in candidates) {
                t.localScale = originalScale * factor;
                t.position = originalPosition; rb.position = originalPosition;
                // Rigid translation preserves scale and rotation, then moves every
                // authored holder joint by the mean palm error.
                Vector3 shift = Vector3.zero;
                // The shift is the mean palm error; errors (0.02,0,0) and (0,0.02,0) give a shift
                // of (0.01,0.01,0).
                for (int i = 0; i < joints.Length; i++) shift += desired[i] - t.TransformPoint(joints[i].anchor);
                shift /= joints.Length;
                // A candidate is skipped if the shift is non-finite or refused by the policy,
                // leaves any anchor over 1 cm from its palm, or any old connected anchor was over
                // 80% of rest height from its palm.
                if (!Finite(shift) || !WeaponPlacementPolicy.Physical(true, supported, graph, joints.Length, shift.magnitude, restHeight) ||
                    joints.Select((j, i) => Vector3.Distance(t.TransformPoint(j.anchor) + shift, desired[i])).Max() > .01f ||
                    joints.Select((j, i) => Vector3.Distance(j.connectedBody.transform.TransformPoint(old[i]), desired[i])).Max() > restHeight * .8f)
                    continue;
                // Transform and rigidbody are set together so they agree.
                t.position = originalPosition + shift; rb.position = t.position;
                for (int i = 0; i < joints.Length; i++) {
                    ConfigurableJoint j = joints[i];
                    // Auto-configure is turned off so the rebuilt connected anchor holds, with the
                    // joint at rest in the new pose.
                    j.autoConfigureConnectedAnchor = false;
                    j.connectedAnchor = j.connectedBody.transform.InverseTransformPoint(t.TransformPoint(j.anchor));
                }
                // Syncing makes ClosestPoint and ComputePenetration use the moved and scaled
                // colliders.
                Physics.SyncTransforms();
                float jointWorld = joints.Max(j => Vector3.Distance(j.transform.TransformPoint(j.anchor), j.connectedBody.transform.TransformPoint(j.connectedAnchor)));
                float grip = joints.Select((j, k) => Vector3.Distance(j.transform.TransformPoint(j.anchor), desired[k])).Max();
                float colliderOverlap = Overlap(weapon);
                // The pre-move overlap is passed so the policy can compare before and after.
                if (WeaponPlacementPolicy.Accept(jointWorld, grip, current, colliderOverlap)) {
                    accepted = true;
                    Debug.Log("UMA_PHYSICAL_WEAPON_FIT " + unit.unitBlueprint.Entity.Name + " " + held.name + " hands=" + joints.Length + " shift=" + shift.magnitude + " scale=" + factor + " joint=" + jointWorld + " grip=" + grip + " overlap=" + current + "->" + colliderOverlap);
                    // This return still runs finally, but accepted skips the rollback.
                    return;
                }
            }
            LogOnce(held.name + " no safe placement fit");
        } catch (Exception e) {
            // Any exception is logged once as a rollback, and finally then restores the pose.
            LogOnce(held.name + " rollback " + e.Message);
        } finally {
            if (!accepted) {
                t.localScale = originalScale; t.position = originalPosition; rb.position = originalPosition;
                for (int i = 0; i < joints.Length; i++) {
                    // The saved anchor is written with auto-configure off, and the original flag
                    // is restored afterwards.
                    joints[i].autoConfigureConnectedAnchor = false;
                    joints[i].connectedAnchor = old[i]; joints[i].autoConfigureConnectedAnchor = autoAnchor[i];
                }
                Physics.SyncTransforms();
            }
        }
    }
}
