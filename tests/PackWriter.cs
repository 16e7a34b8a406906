// The tests' writer of plug-in folders.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// Builds the files the plug-in reads: pack binaries in the byte layout of Write, RGBA PNG icons, a
/// mono WAV and the pilot and light switch files, which tests then delete or overwrite to reach
/// other branches.
/// </summary>
internal static class PackWriter
{
    // World positions; mesh nodes sit at the origin so their vertices are in model space.
    static readonly (string Name, int Parent, float X, float Y, float Z)[] Layout =
    {
        ("Hip", -1, 0, .95f, 0), ("Chest", 0, 0, 1.3f, 0), ("Head", 1, 0, 1.6f, 0),
        ("Thigh_L", 0, -.1f, .78f, 0), ("Knee_L", 3, -.1f, .42f, 0), ("Thigh_R", 0, .1f, .78f, 0), ("Knee_R", 5, .1f, .42f, 0),
        ("Hand_L", 1, -.36f, .96f, .15f), ("Hand_R", 1, .36f, .96f, .15f),
        ("Sp_He_Hair", 2, 0, 1.72f, -.1f), ("Sp_He_Hair_Tip", 9, 0, 1.5f, -.2f),
        ("Sp_Hi_MSkirt", 0, 0, .9f, .1f), ("Sp_Hi_MSkirt_Tip", 11, 0, .6f, .2f),
        ("Sp_Hi_Tail", 0, 0, .95f, -.12f), ("Sp_Hi_Tail_Tip", 13, 0, .7f, -.35f),
        ("M_Body", -1, 0, 0, 0), ("M_Face", 2, 0, 0, 0), ("M_Hair", -1, 0, 0, 0), ("M_Mayu", 2, 0, 0, 0),
    };
    /// <summary>
    /// Nodes that become skin joints: the nine anchored ones plus Sp_He_Hair, Sp_Hi_MSkirt and
    /// Sp_Hi_Tail without their tips; a mesh's joint index points into this list, not into Layout,
    /// which is why body.bones has 12 entries.
    /// </summary>
    static readonly int[] JointNodes = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 11, 13 };
    /// <summary>
    /// Anchor i binds node i to the rig part "Rigidbodies/" plus this name; entry 8, Hand_Right, is
    /// the one a test repoints at a part the unit lacks.
    /// </summary>
    static readonly string[] AnchorPaths = { "Hip", "Torso", "Head", "Thigh_Left", "Knee_Left", "Thigh_Right", "Knee_Right", "Hand_Left", "Hand_Right" };

    /// <summary>
    /// BinaryWriter writes little-endian; every list starts with its int count, and strings are
    /// UTF-8 with an int byte length rather than BinaryWriter's own string format.
    /// </summary>
    public static byte[] Write(UmaModelPack pack)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        void Bytes(byte[] bytes)
        {
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
        void Text(string text) => Bytes(Encoding.UTF8.GetBytes(text));
        void Ints(params ReadOnlySpan<int> values)
        {
            foreach (int value in values) writer.Write(value);
        }
        void Floats(params ReadOnlySpan<float> values)
        {
            foreach (float value in values) writer.Write(value);
        }
        void Each<T>(T[] items, Action<T> write)
        {
            writer.Write(items.Length);
            Array.ForEach(items, write);
        }
        // The four magic bytes go out raw, with no length before them.
        writer.Write("UMA1"u8);
        Each(pack.Nodes, node =>
        {
            Text(node.Name);
            Ints(node.Parent);
            // Ten floats per node: P, Q and S in that order, 3 + 4 + 3.
            Floats([.. node.P, .. node.Q, .. node.S]);
        });
        Each(pack.Joints, joint =>
        {
            Ints(joint.Node);
            // InverseBind is written as its 16 floats.
            Floats(joint.InverseBind);
        });
        Each(pack.Anchors, anchor =>
        {
            Ints(anchor.Node);
            Text(anchor.Path);
        });
        Each(pack.Images, Bytes);
        Each(pack.Materials, material =>
        {
            Text(material.Name);
            // Transparent goes out as int 1 or 0 after the image index.
            Ints(material.Image, material.Transparent ? 1 : 0);
        });
        Each(pack.Meshes, mesh =>
        {
            int count = mesh.Positions.Length / 3;
            // The vertex count comes from Positions at 3 floats per vertex and precedes the
            // vertices; a full box gives 24.
            Ints(mesh.Node, mesh.Material, mesh.Skinned ? 1 : 0, count);
            for (int vertex = 0; vertex < count; vertex++)
            {
                // Each vertex is 8 floats (position, normal, UV), then, for skinned meshes only, 4
                // joint ints and 4 weights.
                Floats([.. mesh.Positions.AsSpan(vertex * 3, 3), .. mesh.Normals.AsSpan(vertex * 3, 3), .. mesh.UV.AsSpan(vertex * 2, 2)]);
                if (mesh.Skinned)
                {
                    Ints(mesh.Joints.AsSpan(vertex * 4, 4));
                    Floats(mesh.Weights.AsSpan(vertex * 4, 4));
                }
            }
            // The index count precedes the indices.
            Ints(mesh.Indices.Length);
            Ints(mesh.Indices);
        });
        return stream.ToArray();
    }

    public static UmaModelPack Chibi()
    {
        // One 4 by 4 image serves every material.
        UmaModelPack pack = new UmaModelPack { Nodes = new UmaModelPack.Node[Layout.Length], Images = [Png(4, 4)] };
        for (int i = 0; i < Layout.Length; i++)
        {
            var (name, parent, x, y, z) = Layout[i];
            var origin = parent < 0 ? default : Layout[parent];
            // Layout holds world positions, so P is the offset from the parent: Chest at 1.3 under
            // Hip at .95 gets P = (0, .35, 0); a root takes the default tuple, all zero, and keeps
            // its world position.
            pack.Nodes[i] = new UmaModelPack.Node { Name = name, Parent = parent, P = [x - origin.X, y - origin.Y, z - origin.Z], Q = [0, 0, 0, 1], S = [1, 1, 1] };
        }
        // Each inverse bind is the identity with minus the joint's world position in elements 12
        // to 14, so Head at (0, 1.6, 0) is moved to the origin.
        pack.Joints = Array.ConvertAll(JointNodes, node => new UmaModelPack.Joint { Node = node, InverseBind = [1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, -Layout[node].X, -Layout[node].Y, -Layout[node].Z, 1] });
        // The anchored joints are the first nine nodes.
        pack.Anchors = Array.ConvertAll(AnchorPaths, path => new UmaModelPack.Anchor { Node = Array.IndexOf(AnchorPaths, path), Path = "Rigidbodies/" + path });
        // Material indices are Body 0, Face 1, Hair 2 and Mayu 3; only Mayu is transparent.
        pack.Materials = Array.ConvertAll(new[] { "Body", "Face", "Hair", "Mayu" }, name => new UmaModelPack.Mat { Name = name, Transparent = name == "Mayu" });
        UmaModelPack.Mesh body = Box(15, 0, [-.15f, .4f, -.1f], [.15f, 1.45f, .1f]);
        // Box corners sit at knee or chest height, nearest to Knee_L, Knee_R or Chest.
        Skin(body, vertex => body.Positions[vertex * 3 + 1] > 1 ? 1 : body.Positions[vertex * 3] < 0 ? 4 : 6, -1);
        UmaModelPack.Mesh hair = Box(17, 2, [-.08f, 1.5f, -.22f], [.08f, 1.75f, -.1f]);
        // Hair vertices split .5 and .5 between Head (joint 2) and Sp_He_Hair (joint 9).
        Skin(hair, vertex => 2, 9);
        // The brows are the front face of a flat box.
        pack.Meshes = [body, Box(16, 1, [-.1f, 1.5f, -.1f], [.1f, 1.72f, .1f]), hair, Box(18, 3, [-.06f, 1.65f, .101f], [.06f, 1.68f, .101f], 1)];
        return pack;
    }

    // Each face has its own four vertices so the normals stay hard; the last face looks along +z.
    static UmaModelPack.Mesh Box(int node, int material, float[] low, float[] high, int faces = 6)
    {
        // Per face, 4 vertices take 12 position and 12 normal floats, 8 UV floats and 6 indices.
        UmaModelPack.Mesh mesh = new UmaModelPack.Mesh { Node = node, Material = material, Positions = new float[faces * 12], Normals = new float[faces * 12], UV = new float[faces * 8], Indices = new int[faces * 6] };
        float[][] bounds = { low, high };
        int[] order = { 0, 1, 2, 0, 2, 3 };
        // Faces run 0 to 5 as -x, +x, -y, +y, -z, +z; with fewer faces only the last ones are
        // built, and start puts the first built face at vertex 0, so faces = 1 builds +z at
        // vertices 0 to 3.
        for (int face = 6 - faces; face < 6; face++)
        {
            // axis and side choose the plane; first and second are the two other axes in cyclic
            // order.
            int axis = face / 2, side = face % 2, first = (axis + 1) % 3, second = (axis + 2) % 3, start = (face - 6 + faces) * 4;
            for (int corner = 0; corner < 4; corner++)
            {
                // Corners 0 to 3 walk (along, across) as (0,0), (1,0), (1,1), (0,1) around the
                // square.
                int vertex = start + corner, along = corner == 1 || corner == 2 ? 1 : 0, across = corner / 2;
                // Counterclockwise seen from outside, so the low side walks the square the other way.
                if (side == 0) (along, across) = (across, along);
                mesh.Positions[vertex * 3 + axis] = bounds[side][axis];
                mesh.Positions[vertex * 3 + first] = bounds[along][first];
                mesh.Positions[vertex * 3 + second] = bounds[across][second];
                mesh.Normals[vertex * 3 + axis] = side * 2 - 1;
                mesh.UV[vertex * 2] = along;
                mesh.UV[vertex * 2 + 1] = across;
            }
            // Two triangles per face, corners 0-1-2 and 0-2-3, stored at slot start / 4 * 6.
            for (int i = 0; i < 6; i++) mesh.Indices[start / 4 * 6 + i] = start + order[i];
        }
        return mesh;
    }

    // Weight 1 to the first joint, or .5 each when there is a second; unused slots are joint 0, weight 0.
    static void Skin(UmaModelPack.Mesh mesh, Func<int, int> first, int second)
    {
        int count = mesh.Positions.Length / 3;
        (mesh.Skinned, mesh.Joints, mesh.Weights) = (true, new int[count * 4], new float[count * 4]);
        for (int vertex = 0; vertex < count; vertex++)
        {
            (mesh.Joints[vertex * 4], mesh.Joints[vertex * 4 + 1]) = (first(vertex), Math.Max(second, 0));
            (mesh.Weights[vertex * 4], mesh.Weights[vertex * 4 + 1]) = second < 0 ? (1f, 0f) : (.5f, .5f);
        }
    }

    public static byte[] Png(int width, int height)
    {
        MemoryStream output = new MemoryStream();
        // The eight fixed bytes every PNG file opens with.
        output.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        void Chunk(string type, byte[] data)
        {
            byte[] body = [.. Encoding.ASCII.GetBytes(type), .. data];
            // The length counts the data only; the CRC covers type and data.
            output.Write([.. BigEndian((uint)data.Length), .. body, .. BigEndian(Crc(body))]);
        }
        // 8 bits per channel, RGBA.
        Chunk("IHDR", [.. BigEndian((uint)width), .. BigEndian((uint)height), 8, 6, 0, 0, 0]);
        MemoryStream compressed = new MemoryStream();
        // IDAT holds zlib-wrapped deflate, hence ZLibStream; disposing it at the end of the using
        // block writes the last block before compressed is read.
        using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal))
        {
            // Each row is a zero filter byte and transparent pixels.
            zlib.Write(new byte[(width * 4 + 1) * height]);
        }
        Chunk("IDAT", compressed.ToArray());
        Chunk("IEND", []);
        return output.ToArray();
    }

    static byte[] BigEndian(uint value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];

    static uint Crc(ReadOnlySpan<byte> bytes)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte value in bytes)
        {
            crc ^= value;
            // Bitwise CRC-32 with the reflected polynomial PNG chunks use, started from all ones
            // and inverted at the end.
            for (int bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
        }
        return ~crc;
    }

    public static byte[] Wav(float seconds)
    {
        // At 22050 samples a second, .3 s gives 6615 samples.
        int rate = 22050, samples = (int)(seconds * rate);
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        writer.Write("RIFF"u8);
        // The RIFF size counts everything after this field: 4 for WAVE, 24 for the fmt chunk, 8
        // for the data header, plus 2 bytes per sample.
        writer.Write(36 + samples * 2);
        writer.Write("WAVEfmt "u8);
        // Pairs of 16-bit fields share an int: PCM and mono, then block size and bits per sample.
        foreach (int value in new[] { 16, 1 | 1 << 16, rate, rate * 2, 2 | 16 << 16 }) writer.Write(value);
        writer.Write("data"u8);
        writer.Write(samples * 2);
        // A 440 Hz sine at amplitude 8000 within the 16-bit range.
        for (int i = 0; i < samples; i++) writer.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate)));
        return stream.ToArray();
    }

    public static void Folder(string directory)
    {
        void Put(string name, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(directory, name)));
            File.WriteAllBytes(Path.Combine(directory, name), bytes);
        }
        // All three packs share the same Chibi model and 256 by 256 icon; only Tokai Teio gets a
        // voice.
        foreach (string stem in new[] { "tokai_teio", "mejiro_mcqueen", "special_week" })
        {
            Put(stem + ".umabin", Write(Chibi()));
            Put("icons/" + stem + ".png", Png(256, 256));
        }
        Put("voices/tokai_teio.wav", Wav(.3f));
        // Each switch file holds a single word; tests delete them for the "no pilot" and
        // plain-material cases.
        Put("physical_rig_pilot.txt", "on\n"u8.ToArray());
        Put("light_profile.txt", "soft\n"u8.ToArray());
    }
}
