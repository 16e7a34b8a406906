/*
 * Turns one decoded model pack into the engine meshes, materials and textures a character is drawn
 * with. Create decodes every image first, then builds each pack mesh from flat arrays: three
 * floats per position and normal, two per UV, four joints and weights per vertex. Skinned meshes
 * also get bone weights and bind poses, meshes with an outline entry get smoothed normals, and
 * soft-lit parts get vertex colours. Shader choice and soft light come from MiniRenderRuntime as
 * they stand when Create runs. Any failure destroys what was built and rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("UmaChibi.Tests")]

/// <summary>
/// The engine meshes, materials and textures of one character, built once at registration and
/// shared by every unit bound to it. Index i of Meshes and Materials is pack mesh i.
/// </summary>
internal sealed class UmaVisualTemplate
{
    internal UmaModelPack Pack;
    internal Mesh[] Meshes;
    internal Material[] Materials;
    private Texture2D[] textures;

    /// <summary>
    /// Reads three consecutive floats from index i; callers pass v * 3, so vertex 2 reads a[6],
    /// a[7] and a[8].
    /// </summary>
    internal static Vector3 V(float[] a, int i) => new Vector3(a[i], a[i + 1], a[i + 2]);

    internal static UmaVisualTemplate Create(UmaModelPack pack, Dictionary<int, float[]> outline)
    {
        // Textures are indexed by pack image, while meshes and materials are indexed by pack mesh;
        // a material finds its texture through mat.Image.
        var t = new UmaVisualTemplate { Pack = pack, textures = new Texture2D[pack.Images.Length],
            Meshes = new Mesh[pack.Meshes.Length], Materials = new Material[pack.Meshes.Length] };
        try
        {
            for (int i = 0; i < pack.Images.Length; i++)
            {
                t.textures[i] = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                // LoadImage resizes the 2x2 texture to the decoded image; a false result throws,
                // so no texture is left undecoded.
                if (!t.textures[i].LoadImage(pack.Images[i], false)) throw new InvalidDataException("Image " + i);
            }
            for (int i = 0; i < pack.Meshes.Length; i++)
            {
                UmaModelPack.Mesh m = pack.Meshes[i];
                UmaModelPack.Mat mat = pack.Materials[m.Material];
                string node = pack.Nodes[m.Node].Name;
                // Every per-vertex array is read by this count: 9 position floats give 3 vertices,
                // which read UV[0..5] and Joints[0..11].
                int count = m.Positions.Length / 3;
                // The engine's mesh arrays are copies, so each is filled here and then assigned.
                var vertices = new Vector3[count];
                var normals = new Vector3[count];
                var uv = new Vector2[count];
                for (int v = 0; v < count; v++)
                {
                    vertices[v] = V(m.Positions, v * 3);
                    normals[v] = V(m.Normals, v * 3);
                    uv[v] = new Vector2(m.UV[v * 2], m.UV[v * 2 + 1]);
                }
                // The initializer assigns in source order, so vertices exist before the triangle
                // indices are checked against them.
                var mesh = new Mesh { name = node, vertices = vertices, normals = normals, uv = uv, triangles = m.Indices };
                t.Meshes[i] = mesh;
                if (m.Skinned)
                {
                    var weights = new BoneWeight[count];
                    for (int v = 0; v < count; v++)
                        weights[v] = new BoneWeight
                        {
                            boneIndex0 = m.Joints[v * 4], boneIndex1 = m.Joints[v * 4 + 1], boneIndex2 = m.Joints[v * 4 + 2], boneIndex3 = m.Joints[v * 4 + 3],
                            weight0 = m.Weights[v * 4], weight1 = m.Weights[v * 4 + 1], weight2 = m.Weights[v * 4 + 2], weight3 = m.Weights[v * 4 + 3],
                        };
                    // InverseBind is column-major, as the Matrix4x4 indexer is.
                    var poses = new Matrix4x4[pack.Joints.Length];
                    for (int j = 0; j < poses.Length; j++)
                    {
                        var pose = new Matrix4x4();
                        // The indexer walks columns, so k = 3 is row 3, column 0.
                        for (int k = 0; k < 16; k++) pose[k] = pack.Joints[j].InverseBind[k];
                        poses[j] = pose;
                    }
                    mesh.boneWeights = weights;
                    // Bind poses follow pack joint order, the same order UmaVisualDriver.Bind uses
                    // for the renderer's bones.
                    mesh.bindposes = poses;
                }
                float[] smooth;
                // Only meshes with an entry get UV channel 3; a null outline leaves every mesh
                // without it.
                if (outline != null && outline.TryGetValue(i, out smooth))
                {
                    var smoothed = new List<Vector3>();
                    for (int v = 0; v < count; v++) smoothed.Add(V(smooth, v * 3));
                    mesh.SetUVs(3, smoothed);
                }
                if (MiniRenderRuntime.Soft && SoftLight.Part(node))
                {
                    var colors = new Color[count];
                    for (int v = 0; v < count; v++)
                    {
                        // Parts whose node name starts with M_Hair use HairRgb, and other soft
                        // parts use Rgb; both take the vertex's own normal.
                        float[] rgb = node.StartsWith("M_Hair", StringComparison.Ordinal)
                            ? SoftLight.HairRgb(m.Normals[v * 3], m.Normals[v * 3 + 1], m.Normals[v * 3 + 2])
                            : SoftLight.Rgb(m.Normals[v * 3], m.Normals[v * 3 + 1], m.Normals[v * 3 + 2]);
                        colors[v] = new Color(rgb[0], rgb[1], rgb[2], 1f);
                    }
                    mesh.colors = colors;
                }
                Shader shader = MiniRenderRuntime.Pick(mat.Transparent);
                // A null shader throws here, and the catch below turns that into full cleanup.
                if (shader == null) throw new InvalidOperationException("No shader for " + node);
                var material = new Material(shader) { name = mat.Name, mainTexture = t.textures[mat.Image] };
                material.SetFloat("_Cutoff", ShaderPackagePolicy.Cutoff(node, mat.Transparent));
                material.SetFloat("_Stage", ShaderPackagePolicy.Stage(MiniRenderRuntime.Soft, node));
                t.Materials[i] = material;
            }
        }
        catch
        {
            // Dispose skips empty slots, so a failure partway through destroys only the objects
            // built so far.
            t.Dispose();
            throw;
        }
        return t;
    }

    /// <summary>
    /// Every unit bound to this template draws these shared objects, so calling this while one is
    /// still bound leaves it with destroyed assets.
    /// </summary>
    internal void Dispose()
    {
        foreach (Object o in Meshes) if (o != null) Object.Destroy(o);
        foreach (Object o in Materials) if (o != null) Object.Destroy(o);
        foreach (Object o in textures) if (o != null) Object.Destroy(o);
    }
}
