// Stand-in for the Unity engine: the screen, touch input, cameras and the graphics assets. The
// renderer is not rebuilt: a camera renders nothing, so a render texture stays blank.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The fullscreen flag is ignored in this stub, and the new size takes effect at once.
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>The phone's touch screen; the host sets the fingers between frames.</summary>
    public static class Input
    {
        static readonly List<Touch> current = new List<Touch>();

        public static Touch[] touches { get { return current.ToArray(); } }
        public static int touchCount { get { return current.Count; } }
        public static Touch GetTouch(int index) { return current[index]; }

        /// <summary>Follows the first finger, as on a phone.</summary>
        public static Vector3 mousePosition { get; private set; }

        /// <summary>Puts fingers down at these screen points, or moves those already down; fingers left over are lifted.</summary>
        public static void SetTouches(params Vector2[] positions)
        {
            for (int i = 0; i < current.Count || i < positions.Length; i++)
            {
                if (i >= positions.Length)
                {
                    current[i] = Lift(current[i]);
                }
                else if (i < current.Count && current[i].phase != TouchPhase.Ended)
                {
                    var touch = current[i];
                    touch.deltaPosition = positions[i] - touch.position;
                    touch.position = positions[i];
                    touch.phase = touch.deltaPosition.magnitude > 0 ? TouchPhase.Moved : TouchPhase.Stationary;
                    current[i] = touch;
                }
                else
                {
                    var touch = new Touch { position = positions[i], phase = TouchPhase.Began, fingerId = Enumerable.Range(0, 10).First(id => current.All(t => t.fingerId != id)) };
                    if (i < current.Count) current[i] = touch;
                    else current.Add(touch);
                }
            }
            if (positions.Length > 0) mousePosition = positions[0];
        }

        /// <summary>Lifts every finger: they end in the next frame.</summary>
        public static void ReleaseTouches()
        {
            for (int i = 0; i < current.Count; i++) current[i] = Lift(current[i]);
        }

        static Touch Lift(Touch touch)
        {
            touch.phase = TouchPhase.Ended;
            touch.deltaPosition = Vector2.zero;
            return touch;
        }

        internal static void EndFrame()
        {
            current.RemoveAll(t => t.phase == TouchPhase.Ended);
            for (int i = 0; i < current.Count; i++) current[i] = new Touch { fingerId = current[i].fingerId, position = current[i].position, phase = TouchPhase.Stationary };
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;
        public int cullingMask = -1;
        public float depth;
        public RenderTexture targetTexture;

        public static Camera[] allCameras
        {
            get { return PlayerLoop.ActiveObjects().SelectMany(g => g.components.OfType<Camera>()).Where(c => c.enabled).ToArray(); }
        }

        /// <summary>
        /// This stub always takes the screen's ratio, even while targetTexture is set, whereas
        /// Unity uses the render target's size.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>Orthographic: the viewport's corners span the camera's view, z is the distance along its forward.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var offset = new Vector3((v.x - 0.5f) * 2 * orthographicSize * aspect, (v.y - 0.5f) * 2 * orthographicSize, v.z);
            return transform.position + transform.rotation * offset;
        }

        /// <summary>The renderer is not rebuilt: nothing is drawn.</summary>
        public void Render() { }
    }

    public class Texture : Object
    {
        internal int w, h;
        internal Color32[] pixels = new Color32[0];
        public virtual int width { get { return w; } }
        public virtual int height { get { return h; } }

        internal void Resize(int width, int height)
        {
            w = width;
            h = height;
            pixels = new Color32[width * height];
        }

        internal override Object Clone()
        {
            var copy = (Texture)base.Clone();
            copy.pixels = (Color32[])pixels.Clone();
            return copy;
        }
    }

    /// <summary>Pixels are kept bottom row first, as Unity reads them.</summary>
    public class Texture2D : Texture
    {
        static Texture2D white;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4);
                    for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = new Color32(255, 255, 255, 255);
                }
                return white;
            }
        }

        /// <summary>Decodes PNG or JPEG data into this texture; false, and the texture unchanged, for other data.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (System.Exception)
            {
                return false;
            }
            Resize(image.Width, image.Height);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int i = ((h - 1 - y) * w + x) * 4;
                    pixels[y * w + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            }
            return true;
        }

        public Color GetPixel(int x, int y)
        {
            return pixels[System.Math.Clamp(y, 0, h - 1) * w + System.Math.Clamp(x, 0, w - 1)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * w + x] = new Color32((byte)(color.r * 255 + 0.5f), (byte)(color.g * 255 + 0.5f), (byte)(color.b * 255 + 0.5f), (byte)(color.a * 255 + 0.5f));
        }

        /// <summary>Reads the rectangle of the active render texture into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active render texture, this stub throws, unlike Unity, which reads from the
            // screen.
            var from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    pixels[(destY + y) * w + destX + x] = from.pixels[((int)source.y + y) * from.w + (int)source.x + x];
                }
            }
        }

        /// <summary>
        /// This does nothing in the stub because pixels only live in the array. Unity uploads them
        /// to the GPU here.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG() { return Encode((writer, data, stream) => writer.WritePng(data, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream)); }

        public byte[] EncodeToJPG() { return Encode((writer, data, stream) => writer.WriteJpg(data, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 75)); }

        byte[] Encode(System.Action<ImageWriter, byte[], Stream> write)
        {
            var data = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    var p = pixels[(h - 1 - y) * w + x];
                    int i = (y * w + x) * 4;
                    data[i] = p.r; data[i + 1] = p.g; data[i + 2] = p.b; data[i + 3] = p.a;
                }
            }
            var stream = new MemoryStream();
            write(new ImageWriter(), data, stream);
            return stream.ToArray();
        }
    }

    /// <summary>What a camera renders into: nothing is drawn, so it stays blank.</summary>
    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth)
        {
            // The depth argument is ignored, and the pixels start all zero, which is transparent
            // black.
            Resize(width, height);
        }
    }

    public class Shader : Object { }

    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        // A null property name is ignored.
        public void SetFloat(string name, float value) { if (name != null) floats[name] = value; }
        public void SetColor(string name, Color value) { if (name != null) colors[name] = value; }
        public void SetTexture(string name, Texture value) { if (name != null) textures[name] = value; }
        public float GetFloat(string name) { return name != null && floats.TryGetValue(name, out var v) ? v : 0f; }
        public Texture GetTexture(string name) { return name != null && textures.TryGetValue(name, out var v) ? v : null; }

        /// <summary>The placeholder shaders declare nothing, so a property is known once it has a value.</summary>
        public bool HasProperty(string name)
        {
            return name != null && (floats.ContainsKey(name) || colors.ContainsKey(name) || textures.ContainsKey(name));
        }

        internal override Object Clone()
        {
            var copy = (Material)base.Clone();
            copy.floats = new Dictionary<string, float>(floats);
            copy.colors = new Dictionary<string, Color>(colors);
            copy.textures = new Dictionary<string, Texture>(textures);
            return copy;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];

        /// <summary>Channel 0 is the only one that the scripts use.</summary>
        public void SetUVs(int channel, List<Vector2> uvs) { uv = uvs.ToArray(); }
    }

    public class MeshFilter : Component
    {
        Mesh meshValue;
        public Mesh mesh { get { return meshValue ?? (meshValue = new Mesh()); } set { meshValue = value; } }
    }

    public class Renderer : Component
    {
        Material materialValue;
        public Material material { get { return materialValue ?? (materialValue = new Material((Shader)null)); } set { materialValue = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class BoxCollider : Component
    {
        public Vector3 size = Vector3.one;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }
}
