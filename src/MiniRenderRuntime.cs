using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Chooses the shaders the model is drawn with: the custom bundle's shader when it loads, else the
/// first built-in that ShaderSelection finds.
/// </summary>
internal static class MiniRenderRuntime
{
    internal static bool Repacked, Soft;
    internal static Shader Custom;
    // Held so the bundles stay loaded, which keeps their shaders findable.
    private static AssetBundle reference, custom;

    private static bool Available(string name) => Shader.Find(name) != null;

    internal static void Configure(string root)
    {
        Repacked = File.Exists(Path.Combine(root, ShaderPackagePolicy.Reference(true)));
        string profile = Path.Combine(root, "light_profile.txt");
        Soft = SoftLight.Enabled(File.Exists(profile) ? File.ReadAllText(profile) : null);
    }

    /// <summary>
    /// Writes the chosen names beside the plug-in, e.g. "opaque=Unlit/Texture", "none" when no
    /// shader is found.
    /// </summary>
    internal static void Probe(string root)
    {
        string bundle = Path.Combine(root, ShaderPackagePolicy.Reference(Repacked));
        if (reference == null && File.Exists(bundle)) reference = AssetBundle.LoadFromFile(bundle);
        string text = "opaque=" + (ShaderSelection.Choose(false, Available) ?? "none") + "\n" +
            "transparent=" + (ShaderSelection.Choose(true, Available) ?? "none") + "\n";
        File.WriteAllText(Path.Combine(root, ShaderPackagePolicy.Marker(Repacked)), text);
        Debug.Log("UMA_SHADER_PROBE " + text.Replace("\n", " ").Trim());
    }

    internal static void LoadCustom(string root)
    {
        string path = Path.Combine(root, ShaderPackagePolicy.CustomFile);
        if (custom == null && File.Exists(path)) custom = AssetBundle.LoadFromFile(path);
        Custom = custom == null ? null : custom.LoadAsset<Shader>(ShaderPackagePolicy.CustomName);
    }

    internal static Shader Pick(bool transparent)
    {
        if (Custom != null) return Custom;
        string name = ShaderSelection.Choose(transparent, Available);
        return name == null ? null : Shader.Find(name);
    }
}

internal static class NativeOutline
{
    /// <summary>
    /// Per mesh, each vertex gets the normalized sum of the normals of all vertices at its position,
    /// so the game's outline does not split at hard edges: a cube corner's three face normals give
    /// (.577, .577, .577).
    /// </summary>
    internal static Dictionary<int, float[]> Load(string path, UmaModelPack pack)
    {
        var outline = new Dictionary<int, float[]>();
        for (int m = 0; m < pack.Meshes.Length; m++)
        {
            UmaModelPack.Mesh mesh = pack.Meshes[m];
            var sums = new Dictionary<Vector3, Vector3>();
            for (int i = 0; i < mesh.Positions.Length; i += 3)
            {
                Vector3 at = UmaVisualTemplate.V(mesh.Positions, i), sum;
                sums.TryGetValue(at, out sum);
                sums[at] = sum + UmaVisualTemplate.V(mesh.Normals, i);
            }
            var smooth = new float[mesh.Positions.Length];
            for (int i = 0; i < smooth.Length; i += 3)
            {
                Vector3 sum = sums[UmaVisualTemplate.V(mesh.Positions, i)];
                if (sum.sqrMagnitude < 1e-12f)
                    throw new InvalidDataException("Zero outline normal in " + Path.GetFileName(path) + " mesh " + pack.Nodes[mesh.Node].Name);
                Vector3 n = sum.normalized;
                smooth[i] = n.x;
                smooth[i + 1] = n.y;
                smooth[i + 2] = n.z;
            }
            outline.Add(m, smooth);
        }
        return outline;
    }
}
