/*
 * Holds the fixed choices for the chibi render setup: which shader bundle and probe file names to
 * use, which nodes get soft lighting or an alpha cutoff, an ordered fallback shader search, and a
 * soft-light tint computed from a direction vector.
 */
using System;
using System.Linq;
using UnityEngine;

public static class ShaderPackagePolicy
{
    public const string CustomFile = "uma_mini_2019.unity3d";
    public const string CustomName = "UmaChibi/MiniSurface";

    public static string Reference(bool repacked) =>
        repacked ? "render_reference_v7.unity3d" : "render_reference.unity3d";

    public static string Marker(bool repacked) =>
        repacked ? "official_shader_probe_v7.result.txt" : "official_shader_probe.result.txt";

    /// <summary>
    /// Returns 1 only when the soft profile is on and the node name starts with a body, hair or
    /// tail prefix; every other case gives 0.
    /// </summary>
    public static float Stage(bool soft, string node) =>
        soft && SoftLight.Part(node) ? 1f : 0f;

    public static float Cutoff(string node, bool transparent) =>
        transparent && node.StartsWith("M_Mayu", StringComparison.Ordinal) ? .5f : 0f;
}

public static class ShaderSelection
{
    /// <summary>
    /// Returns the first name in the ordered list that the caller's predicate accepts, or null when
    /// none is available. Transparent materials try Unlit/Transparent first and opaque ones try
    /// Unlit/Texture first.
    /// </summary>
    public static string Choose(bool transparent, Func<string, bool> available)
    {
        var names = transparent
            ? new[] { "Unlit/Transparent", "Standard", "Legacy Shaders/Transparent/Diffuse", "Particles/Standard Unlit" }
            : new[] { "Unlit/Texture", "Standard", "Legacy Shaders/Diffuse", "Particles/Standard Unlit" };
        foreach (var name in names)
            if (available(name)) return name;
        return null;
    }
}

public static class SoftLight
{
    public static bool Enabled(string profile) =>
        string.Equals((profile ?? "").Trim(), "soft", StringComparison.OrdinalIgnoreCase);

    public static bool Part(string n) =>
        n.StartsWith("M_Body", StringComparison.Ordinal) ||
        n.StartsWith("M_Hair", StringComparison.Ordinal) ||
        n.StartsWith("M_Tail", StringComparison.Ordinal);

    /// <summary>
    /// Uses the same shading as Rgb but deepens each channel's darkening. For a fully shadowed
    /// direction Rgb gives (.91, .9, .94) and this gives (.793, .76, .88).
    /// </summary>
    public static float[] HairRgb(float x, float y, float z)
    {
        var rgb = Rgb(x, y, z);
        return new[] {
            1f - ((1f - rgb[0]) * 2.3f),
            1f - ((1f - rgb[1]) * 2.4f),
            1f - ((1f - rgb[2]) * 2f),
        };
    }

    public static float[] Rgb(float x, float y, float z)
    {
        // A zero, NaN or infinite length returns plain white, which avoids dividing by zero below.
        float len = (float)Math.Sqrt((x * x) + (y * y) + (z * z));
        if (len < 0.000001f || float.IsNaN(len) || float.IsInfinity(len))
            return new[] { 1f, 1f, 1f };

        // facing is .5 plus half the cosine between the vector and the fixed key (.45, .5, .7), so
        // it runs from 0 to 1. A vector along the key gives facing 1, ramp clamps to 1 and the
        // result is white; the opposite direction gives shadow 1.
        float facing = .5f + (.5f * ((x * .45f) + (y * .5f) + (z * .7f)) / (KeyLength * len));
        float ramp = Math.Max(0f, Math.Min(1f, (facing - .3f) / .44f));
        float smooth = ramp * ramp * (3f - (2f * ramp));
        float shadow = 1f - smooth;
        return new[] {
            1f - (.09f * shadow),
            1f - (.1f * shadow),
            1f - (.06f * shadow),
        };
    }

    private static readonly float KeyLength = (float)Math.Sqrt(0.9425f);
}
