// Stand-in for Unity's rendering types (Canvas, Camera, Sprite, Texture2D, Shader, Material, Renderer), for running Rain Cycler without the game.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }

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
    }

    public sealed class Camera : Behaviour
    {
        // a pixel camera looking along its forward axis: world x and y are screen pixels, z is the depth in front of it
        public Vector3 WorldToScreenPoint(Vector3 position) => new Vector3(position.x, position.y, Vector3.Dot(position - transform.position, transform.rotation * Vector3.forward));
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }

        /// <summary>
        /// rect and pivot are dropped and only the texture is kept, while a Unity sprite stores
        /// both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = color;
        }

        /// <summary>
        /// Empty here; Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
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

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// A plain property: it returns the assigned material, whereas Unity's getter hands each
        /// renderer its own copy of the shared material.
        /// </summary>
        public Material material { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform rootBone { get; set; }
    }
}
