// Stand-in for Unity's rendering types (Canvas, Camera, Sprite, Texture2D, Shader, Material, Renderer), for running Rain Cycler without the game.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }

        // the top-most canvas among this one and its parents
        public Canvas rootCanvas
        {
            get
            {
                Canvas top = this;
                for (Transform t = transform.parentRef; t is object; t = t.parentRef)
                {
                    Canvas canvas = t.owner.GetComponent<Canvas>();
                    if (canvas is object) top = canvas;
                }
                return top;
            }
        }

        public bool isRootCanvas => ReferenceEquals(rootCanvas, this);
    }

    public sealed class Camera : Behaviour
    {
        private static Camera mainCamera;

        public static Camera main { get { return mainCamera ? mainCamera : null; } set { mainCamera = value; } }

        // a pixel camera looking along its forward axis: world x and y are screen pixels, z is the depth in front of it
        public Vector3 WorldToScreenPoint(Vector3 position) => new Vector3(position.x, position.y, Vector3.Dot(position - transform.position, transform.forward));
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // in pixels from the rect's bottom-left corner, as Unity reports it
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
    }

    public enum TextureWrapMode
    {
        Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3
    }

    public enum FilterMode
    {
        Point = 0, Bilinear = 1, Trilinear = 2
    }

    public enum TextureFormat
    {
        ARGB32 = 5, RGBA32 = 4
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        // how many times the pixels were sent with Apply
        public uint updateCount { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            if (pixels.Length == 0) return Color.clear;
            return pixels[Wrap(y, height) * width + Wrap(x, width)];
        }

        private int Wrap(int value, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat) return (value % size + size) % size;
            return Mathf.Clamp(value, 0, size - 1);
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("SetPixels: the array holds " + (colors?.Length ?? 0) + " colors, the texture " + pixels.Length + " pixels.");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void Apply() => Apply(true, false);
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) => updateCount++;
    }

    public sealed class Shader : Object
    {
        // the names Shader.Find knows; the host may add more
        public static readonly List<string> builtInNames = new List<string> { "Sprites/Default", "UI/Default", "Standard", "Unlit/Texture", "Unlit/Color", "Unlit/Transparent" };

        private static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();

        private Shader() { }

        public static Shader Find(string name)
        {
            if (name == null || !builtInNames.Contains(name)) return null;
            if (!loaded.TryGetValue(name, out Shader shader) || !shader)
            {
                shader = new Shader { name = name };
                loaded[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        public Material(Shader shader) => this.shader = shader;

        public Material(Material source)
        {
            shader = source.shader;
            mainTexture = source.mainTexture;
            color = source.color;
            name = source.name;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        private Material current;
        private bool ownsMaterial;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return current; }
            set
            {
                current = value;
                ownsMaterial = false;
            }
        }

        // the first read makes the renderer its own copy of the shared material, as Unity does
        public Material material
        {
            get
            {
                if (!ownsMaterial && current)
                {
                    current = new Material(current) { name = current.name + " (Instance)" };
                    ownsMaterial = true;
                }
                return current;
            }
            set
            {
                current = value;
                ownsMaterial = true;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
    }
}
