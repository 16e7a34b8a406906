using System;
using UnityEngine;

/// <summary>
/// The plain rules that the secondary motion and weapon placement rest on, kept apart from the
/// engine so they can be checked by number.
/// </summary>
public static class QualityPolicy
{
    /// <summary>
    /// Clamped 0..1 parameter of the point of segment a-b nearest p. Coinciding ends give 0; p =
    /// (1, 5, 0) on a = (0, 0, 0), b = (2, 0, 0) gives 0.5.
    /// </summary>
    public static float SegmentT(float px, float py, float pz, float ax, float ay, float az, float bx, float by, float bz)
    {
        float dx = bx - ax, dy = by - ay, dz = bz - az;
        float length = (dx * dx) + (dy * dy) + (dz * dz);
        if (length < 1e-12f) return 0f;
        float t = (((px - ax) * dx) + ((py - ay) * dy) + ((pz - az) * dz)) / length;
        return Math.Max(0f, Math.Min(1f, t));
    }

    /// <summary>
    /// Depth past the tolerated overlap: radius .05, distance .03, allowed .01 gives .01.
    /// </summary>
    public static float Penetration(float radius, float distance, float allowed) =>
        Math.Max(0f, radius - distance - allowed);

    /// <summary>
    /// A change counts only when it lowers the value by more than 1e-5, the margin Grip counts as
    /// improved.
    /// </summary>
    public static bool Accept(float before, float after) => after + 1e-5f < before;
}

public static class WeaponPlacementPolicy
{
    /// <summary>
    /// Placement runs only on a supported joint graph held in one or two hands, and moves the weapon
    /// at most a quarter of the model's rest height: 0.3 at a height of 1.2.
    /// </summary>
    public static bool Physical(bool enabled, bool supported, bool graph, int hands, float shift, float restHeight) =>
        enabled && supported && graph && (hands == 1 || hands == 2) &&
        !float.IsNaN(restHeight) && !float.IsInfinity(restHeight) && restHeight > 0f &&
        !float.IsNaN(shift) && !float.IsInfinity(shift) && shift <= restHeight * .25f;

    /// <summary>
    /// A fit stands when the joints meet and the grips reach the palms within 1 cm, and the weapon
    /// overlaps the body no more than before.
    /// </summary>
    public static bool Accept(float jointWorld, float grip, float before, float after) =>
        jointWorld <= .01f && grip <= .01f && after <= before;
}

/// <summary>
/// Keeps secondary bone tips out of held weapons, as SecondaryCollision does for the body.
/// </summary>
public sealed class WeaponClearance
{
    private readonly Collider[] weapons;
    private readonly float radius;

    public WeaponClearance(Collider[] weapons, float radius)
    {
        this.weapons = weapons;
        this.radius = radius;
    }

    private float Nearest(Vector3 p, out Vector3 nearest)
    {
        float best = float.PositiveInfinity;
        nearest = p;
        foreach (Collider c in weapons)
        {
            if (c == null || !c.enabled || c.isTrigger) continue;
            Vector3 q = c.ClosestPoint(p);
            float distance = Vector3.Distance(q, p);
            if (distance < best)
            {
                best = distance;
                nearest = q;
            }
        }
        return best;
    }

    public void Correct(Transform bone, Transform tip, float maxAngle)
    {
        Vector3 p = tip.position, nearest;
        float oldDistance = Nearest(p, out nearest);
        float depth = QualityPolicy.Penetration(radius, oldDistance, 0f);
        if (depth < 0.00001f) return;
        // A tip inside the weapon gives no push direction, so the bone is left alone.
        Vector3 away = p - nearest;
        if (away.sqrMagnitude < 0.000000001f) return;
        Vector3 from = p - bone.position;
        Vector3 to = p + away.normalized * depth - bone.position;
        if (from.sqrMagnitude < 0.000000001f || to.sqrMagnitude < 0.000000001f) return;
        Quaternion before = bone.rotation;
        bone.rotation = Quaternion.RotateTowards(Quaternion.identity, Quaternion.FromToRotation(from, to), maxAngle) * before;
        float newDistance = Nearest(tip.position, out nearest);
        if (!QualityPolicy.Accept(-oldDistance, -newDistance))
            bone.rotation = before;
        else
            UmaQualityDiagnostics.Collision();
    }
}
