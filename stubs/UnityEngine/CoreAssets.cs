// Stand-in for Unity's asset types (art and text): blank holders of the values the scripts read and write.
using System;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_pixels;
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width; this.height = height; this.format = format;
            m_pixels = new Color[width * height];
        }
        internal Texture2D() : this(0, 0) { }
        public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }
        public void SetPixels(Color[] colors) { m_pixels = (Color[])colors.Clone(); }
        /// <summary>
        /// Out-of-range x or y throws or reads another row in this stub, unlike Unity, which clamps
        /// or repeats it by wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { return m_pixels[y * width + x]; }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// Gives an empty array in this stub, unlike Unity, which returns PNG file bytes.
        /// </summary>
        public byte[] EncodeToPNG() { return new byte[0]; }
    }

    public sealed class Sprite : Object
    {
        public Rect rect { get; internal set; }
        public Texture2D texture { get; internal set; }
        public Vector2 pivot { get; internal set; }
        public Bounds bounds { get; internal set; }
        public float pixelsPerUnit { get; internal set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        /// <summary>
        /// bounds stays zero in this stub, unlike Unity, which derives it from rect, pivot and
        /// pixelsPerUnit.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit }; }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Never null in this stub, unlike Unity, which returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; name = source.name; }
        internal Material() { }
        /// <summary>
        /// The value is dropped and GetFloat always gives 0 in this stub, unlike Unity, which
        /// stores and returns it.
        /// </summary>
        public void SetFloat(string name, float value) { }
        public float GetFloat(string name) { return 0f; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public Color[] colors { get; set; } = new Color[0];
        /// <summary>
        /// colors survive Clear in this stub, unlike Unity, which clears all vertex data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }
    }

    public sealed class Font : Object
    {
        public Material material { get; set; } = new Material();
    }

    public class TextAsset : Object
    {
        readonly string m_text;
        public TextAsset() : this("") { }
        internal TextAsset(string text) { m_text = text ?? ""; }
        public string text { get { return m_text; } }
        public byte[] bytes { get { return Encoding.UTF8.GetBytes(m_text); } }
        public override string ToString() { return m_text; }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
        public int frequency { get; internal set; } = 44100;
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public bool legacy { get; set; }
    }
}
