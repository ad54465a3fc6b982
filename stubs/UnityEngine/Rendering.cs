// Stand-in for the Unity engine's rendering types: they hold their state; nothing is drawn. Texture2D keeps real pixels.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;
        private MaterialPropertyBlock m_PropertyBlock;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial { get => m_Material; set => m_Material = value; }
        /// <summary>
        /// Returns the shared material itself, so a change through it reaches every renderer using
        /// it; Unity's material getter first gives this renderer its own copy.
        /// </summary>
        public Material material { get => m_Material; set => m_Material = value; }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_PropertyBlock = properties;
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class Mesh : Object { }

    public class Sprite : Object { }

    public class Material : Object
    {
        [SerializeField] private Color m_Color = Color.white;

        public Color color { get => m_Color; set => m_Color = value; }

        // Blank materials have no shader, so no property holds a value.
        public float GetFloat(string name) => 0f;
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    // Pixels are stored row by row from the bottom row up, as Unity's GetPixels returns them.
    public class Texture2D : Texture
    {
        private Color[] m_Pixels;

        public Texture2D() : this(1024, 1024) { }

        public Texture2D(int width, int height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture size must not be negative.");
            this.width = width;
            this.height = height;
        }

        private Color[] pixels => m_Pixels ??= new Color[width * height];

        private static int Wrap(int v, int n) => n == 0 ? 0 : ((v % n) + n) % n;

        public Color GetPixel(int x, int y) => width == 0 || height == 0 ? Color.clear : pixels[Wrap(y, height) * width + Wrap(x, width)];

        public void SetPixel(int x, int y, Color color)
        {
            if (width > 0 && height > 0) pixels[Wrap(y, height) * width + Wrap(x, width)] = color;
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < width * height)
                throw new ArgumentException("Texture2D.SetPixels: array size does not match texture size.");
            Array.Copy(colors, pixels, width * height);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Texture2D.SetPixels: array size is smaller than the block.");
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(colors, row * blockWidth, pixels, (y + row) * width + x, blockWidth);
        }

        private void CheckBlock(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + ", " + y + ", " + blockWidth + "x" + blockHeight + " in " + width + "x" + height + ").");
        }

        /// <summary>
        /// Empty here: pixel writes already land in the array, where Unity's Apply uploads them to
        /// the GPU.
        /// </summary>
        public void Apply() { }

        // Nothing is ever rendered, so there is nothing to read: the pixels stay as they are.
        public void ReadPixels(Rect source, int destX, int destY) { }

        public byte[] EncodeToPNG()
        {
            var raw = new byte[height * (width * 4 + 1)];
            int i = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                raw[i++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    raw[i++] = ToByte(c.r); raw[i++] = ToByte(c.g); raw[i++] = ToByte(c.b); raw[i++] = ToByte(c.a);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8; header[9] = 6;
            WriteChunk(png, "IHDR", header);
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) z.Write(raw);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte ToByte(float f) => (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f);

        private static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            WriteInt(chunk, 0, data.Length);
            for (int k = 0; k < 4; k++) chunk[4 + k] = (byte)type[k];
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int k = 4; k < data.Length + 8; k++)
            {
                crc ^= chunk[k];
                for (int bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteInt(chunk, data.Length + 8, (int)~crc);
            s.Write(chunk);
        }
    }

    public enum RenderTextureFormat { Default = 7 }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture() : this(1024, 1024, 0) { }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        /// <summary>
        /// Depth and format are ignored; Unity builds the texture's buffers from them.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }
    }

    // A pinhole camera at its transform, looking along its forward axis, over Screen.width x Screen.height.
    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private RenderTexture m_TargetTexture;

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }

        public void Render() { }

        private float FocalLength => Screen.height / 2f / (float)Math.Tan(m_FieldOfView * Math.PI / 360.0);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float depth = local.z == 0f ? 1e-6f : local.z;
            float f = FocalLength;
            return new Vector3(Screen.width / 2f + local.x * f / depth, Screen.height / 2f + local.y * f / depth, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float f = FocalLength;
            var local = new Vector3((position.x - Screen.width / 2f) / f, (position.y - Screen.height / 2f) / f, 1f);
            // The ray starts at the camera's own position, while Unity's starts on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public class Light : Behaviour
    {
        [SerializeField] private float m_Range = 10f;

        public float range { get => m_Range; set => m_Range = value; }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public static class GUI
    {
        public static void DrawTexture(Rect position, Texture image) { }
    }

    [Serializable]
    public struct LOD
    {
        public Renderer[] renderers;
    }

    public class LODGroup : Component
    {
        [SerializeField] private LOD[] m_LODs = { new LOD { renderers = new Renderer[0] } };

        public LOD[] GetLODs() => (LOD[])m_LODs.Clone();
        public void SetLODs(LOD[] lods) => m_LODs = (LOD[])lods.Clone();
    }

    // The project's four quality levels (the menu names them), kept with the player's settings as
    // Unity keeps them.
    public static class QualitySettings
    {
        private const int LevelCount = 4;

        public static int GetQualityLevel() => PlayerPrefs.GetInt("UnityGraphicsQuality", LevelCount - 1);
        /// <summary>
        /// Only the clamped index is stored; unlike Unity, no setting changes with it and
        /// applyExpensiveChanges has no effect.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => PlayerPrefs.SetInt("UnityGraphicsQuality", Math.Clamp(index, 0, LevelCount - 1));
        public static void IncreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(GetQualityLevel() + 1);
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here so the host picks the size; in Unity both are read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public class Terrain : Behaviour
    {
        [SerializeField] private TerrainData m_TerrainData;
        [SerializeField] private Material m_MaterialTemplate;

        /// <summary>
        /// A missing terrain data object is created on first read, where Unity's getter gives null.
        /// </summary>
        public TerrainData terrainData { get => m_TerrainData ??= new TerrainData(); set => m_TerrainData = value; }
        public Material materialTemplate { get => m_MaterialTemplate; set => m_MaterialTemplate = value; }
    }

    // A square height map, heights[y, x] in 0..1.
    public class TerrainData : Object
    {
        private int m_Resolution = 1025;
        private float[,] m_Heights;

        public int heightmapResolution
        {
            get => m_Resolution;
            // Any value of 1 or more is kept as given and the stored heights are dropped, so all
            // read as zero; Unity rounds it to a power of two plus one within its limits.
            set { m_Resolution = Math.Max(value, 1); m_Heights = null; }
        }

        private float[,] heights => m_Heights ??= new float[m_Resolution, m_Resolution];

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            Check(xBase, yBase, width, height);
            var result = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    result[y, x] = heights[yBase + y, xBase + x];
            return result;
        }

        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            int height = values.GetLength(0), width = values.GetLength(1);
            Check(xBase, yBase, width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    heights[yBase + y, xBase + x] = values[y, x];
        }

        private void Check(int xBase, int yBase, int width, int height)
        {
            if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > m_Resolution || yBase + height > m_Resolution)
                throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
        }
    }
}

// Namespaces that src/ names only in `using` lines; each needs one type to exist.
namespace UnityEngine.Rendering
{
    internal static class RenderingNamespace { }
}

namespace UnityEngine.Experimental.Rendering
{
    internal static class ExperimentalRenderingNamespace { }
}

namespace UnityEngine.Assertions
{
    internal static class AssertionsNamespace { }
}
