// Stand-in for the Unity engine's render, asset and sound types (UnityEngine), for building and running the plug-in without the engine.
// Render data and sound are held, never drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private readonly List<Vector3>[] channels = new List<Vector3>[8];

        public Vector3[] vertices { get; set; }
        public Vector3[] normals { get; set; }
        public Vector2[] uv { get; set; }
        public int[] triangles { get; set; }
        public Color[] colors { get; set; }
        public BoneWeight[] boneWeights { get; set; }
        public Matrix4x4[] bindposes { get; set; }

        /// <summary>
        /// Keeps a copy of the coordinates for UV channel 0 to 7.
        /// </summary>
        public void SetUVs(int channel, List<Vector3> uvs) { channels[channel] = new List<Vector3>(uvs); }

        public void GetUVs(int channel, List<Vector3> uvs)
        {
            uvs.Clear();
            if (channels[channel] != null) uvs.AddRange(channels[channel]);
        }
    }

    public class Shader : Object
    {
        private static readonly string[] BuiltIn =
        {
            "Standard", "Unlit/Texture", "Unlit/Transparent", "Legacy Shaders/Diffuse", "Legacy Shaders/Transparent/Diffuse", "Particles/Standard Unlit",
        };

        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        private Shader() { }

        /// <summary>
        /// One of the engine's built-in shaders by name; null for any other name.
        /// </summary>
        public static Shader Find(string name)
        {
            // Only these six names are found here, while Unity's Shader.Find returns any shader
            // that is included in the build.
            if (Array.IndexOf(BuiltIn, name) < 0) return null;
            Shader shader;
            if (!found.TryGetValue(name, out shader) || shader == null) found[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }

        public void SetFloat(string name, float value) { floats[name] = value; }

        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private static Texture2D white;

        /// <summary>
        /// The format and mipChain arguments are ignored here, while in Unity they set the
        /// texture's format and whether it has mip levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null) white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                return white;
            }
        }

        /// <summary>
        /// Takes the size from a PNG's header; no pixels are decoded. False for anything that is not a PNG.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            // Unity's LoadImage also accepts JPG data and decodes the pixels, which this stub
            // never does.
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < 8; i++)
                if (data[i] != signature[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            int pngWidth = BigEndian(data, 16), pngHeight = BigEndian(data, 20);
            if (pngWidth <= 0 || pngHeight <= 0) return false;
            width = pngWidth;
            height = pngHeight;
            return true;
        }

        private static int BigEndian(byte[] data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
    }

    public class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect, pivot and pixelsPerUnit arguments are dropped here, while Unity's sprite keeps
        /// them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture };
    }

    /// <summary>
    /// Reads no bundle: nothing is ever loaded from one.
    /// </summary>
    public class AssetBundle : Object
    {
        private AssetBundle() { }

        /// <summary>
        /// This always gives null here, while Unity's LoadFromFile loads the bundle at the path and
        /// gives null only when that fails.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) => null;
        public T LoadAsset<T>(string name) where T : Object { return null; }
    }

    public class AudioClip : Object
    {
        private float[] data;
        private int channels;

        private AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, channels = channels, data = new float[lengthSamples * channels] };
        }

        /// <summary>
        /// Copies interleaved samples in from the sample frame offsetSamples, as far as the clip reaches.
        /// </summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (data == null || start < 0 || start >= this.data.Length) return false;
            Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        // There is no sound device; the clip is not played.
        public void PlayOneShot(AudioClip clip)
        {
        }
    }
}
