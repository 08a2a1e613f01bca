// Stand-in of Unity's rendering types. Nothing is drawn: textures keep their pixels, meshes their
// vertices and triangles, renderers and cameras their settings; the camera does the real ray maths.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGB24, RGBA32, ARGB32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
    }

    public class Texture2D : Texture
    {
        private readonly Color[] pixels;
        private static Texture2D white;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// The format and mipChain arguments are ignored in this stub.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(1, 1);
                    white.SetPixel(0, 0, Color.white);
                }
                return white;
            }
        }

        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, pixels.Length);
        /// <summary>
        /// Both Apply overloads do nothing here, unlike Unity, which uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
    }

    public static class Resources
    {
        private static Mesh cube;

        /// <summary>The engine's built-in assets: here only "Cube.fbx", the unit cube's mesh, one shared asset as in Unity.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (path != "Cube.fbx") return null;
            if (cube != null) return cube as T;
            Vector3[] corners = new Vector3[8];
            for (int i = 0; i < 8; i++) corners[i] = new Vector3((i >> 2) - 0.5f, ((i >> 1) & 1) - 0.5f, (i & 1) - 0.5f);
            int[] quads = { 0, 1, 3, 2, 4, 6, 7, 5, 0, 4, 5, 1, 2, 3, 7, 6, 0, 2, 6, 4, 1, 5, 7, 3 };
            int[] triangles = new int[36];
            for (int q = 0; q < 24; q += 4) // each face's quad as two triangles
                new[] { quads[q], quads[q + 1], quads[q + 2], quads[q], quads[q + 2], quads[q + 3] }.CopyTo(triangles, q / 4 * 6);
            // The mesh has only the 8 shared corners and no normals or uv, unlike Unity's built-in
            // cube, which has 24 vertices so each face keeps its own normals and uv.
            cube = new Mesh { name = "Cube", vertices = corners, triangles = triangles };
            return cube as T;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, never null, unlike Unity, where an unknown shader name
        /// gives null.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public Material(Shader shader) { this.shader = shader; }
    }

    public class Font : Object
    {
        public int size;
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname, size = size };
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material;
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Canvas : Behaviour { }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
    }

    public static class RenderSettings
    {
        public static Color ambientLight = Color.gray;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public Color backgroundColor;
        public static Camera main { get; private set; }
        public float aspect => Screen.width / (float)Screen.height;

        private void Awake()
        {
            // The first camera to wake becomes main, whatever its tag, unlike Unity, which returns
            // the first enabled camera tagged MainCamera.
            if (main == null) main = this;
        }

        /// <summary>Direction in camera space through the viewport point (0..1), at depth 1.</summary>
        private Vector3 ViewDirection(float vx, float vy)
        {
            float t = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            return new Vector3((vx * 2f - 1f) * t * aspect, (vy * 2f - 1f) * t, 1f);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 d = ViewDirection(pos.x / Screen.width, pos.y / Screen.height);
            Quaternion r = transform.rotation;
            return new Ray(transform.position + r * (d * nearClipPlane), r * d);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v) => transform.position + transform.rotation * (ViewDirection(v.x, v.y) * v.z);
    }
}
