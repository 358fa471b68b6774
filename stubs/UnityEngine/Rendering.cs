// Stand-in for Unity (UnityEngine): rendering without pixels -- Renderer visibility (visible while
// enabled and active, with OnBecameVisible/OnBecameInvisible), materials, shaders, textures, meshes,
// lights, cameras, particle systems and canvases keep their values; a capture is a blank texture.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Imitates Unity rendering state without drawing: objects keep the values set on them,
    /// renderers and mesh filters copy shared assets on first access as Unity does, and visibility
    /// changes are reported by message.
    /// </summary>
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public enum LightShadows { None, Hard, Soft }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextureFormat { ARGB32 = 5, RGB24 = 3 }
    public enum RenderTextureFormat { ARGB32 = 0 }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4 }

    public class Shader : Object
    {
        internal static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// An unknown name gets a new Shader, cached for later calls, so this stub never returns
        /// null, unlike Unity, which returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!shaders.TryGetValue(name, out s))
            {
                s = new Shader { name = name };
                shaders[name] = s;
            }
            return s;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.ARGB32, bool mipmap = true)
        {
            this.width = width;
            this.height = height;
        }

        // reads the size of a PNG image; the pixels are not kept
        public bool LoadImage(byte[] data)
        {
            // JPG data returns false here, while Unity's LoadImage decodes JPG as well as PNG.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        // nothing is drawn here: the screen has no pixels to read, and the texture stays blank
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTextureFormat format;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public void Release() { }
    }

    public static class Graphics
    {
        // copies nothing but the fact: there are no pixels in the stand-in
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
    }

    public class Font : Object { }

    public class TextAsset : Object
    {
        internal byte[] data = new byte[0];

        public TextAsset() { }

        public TextAsset(string text)
        {
            data = System.Text.Encoding.UTF8.GetBytes(text);
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(data); }
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        public MaterialGlobalIlluminationFlags globalIlluminationFlags;
        internal HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
            globalIlluminationFlags = source.globalIlluminationFlags;
            keywords = new HashSet<string>(source.keywords);
            name = source.name;
        }

        internal override Object CloneAsset()
        {
            return new Material(this);
        }

        public void DisableKeyword(string keyword)
        {
            keywords.Remove(keyword);
        }
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        [NonSerialized] bool visible;
        [NonSerialized] bool instanced;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public Material[] sharedMaterials = new Material[0];

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>
        /// No camera is consulted here, whereas Unity reports a renderer as visible only when some
        /// camera, the scene view included, can see it.
        /// </summary>
        public bool isVisible
        {
            get { return visible; }
        }

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set
            {
                if (sharedMaterials.Length == 0) sharedMaterials = new Material[1];
                sharedMaterials[0] = value;
            }
        }

        // like Unity: the first access makes this renderer's own copies of its materials
        public Material material
        {
            get
            {
                Instance();
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                instanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return (Material[])sharedMaterials.Clone();
            }
            set
            {
                sharedMaterials = (Material[])value.Clone();
                instanced = true;
            }
        }

        void Instance()
        {
            if (instanced) return;
            instanced = true;
            for (int i = 0; i < sharedMaterials.Length; i++)
            {
                if (sharedMaterials[i] != null)
                {
                    var m = new Material(sharedMaterials[i]);
                    m.name = sharedMaterials[i].name + " (Instance)";
                    sharedMaterials[i] = m;
                }
            }
        }

        internal static void UpdateVisibility()
        {
            var changed = new List<Renderer>();
            foreach (var r in Engine.renderers)
            {
                if (r.destroyed) continue;
                bool now = r.m_Enabled && r.gameObject.activeInHierarchy;
                if (now != r.visible)
                {
                    r.visible = now;
                    changed.Add(r);
                }
            }
            foreach (var r in changed)
            {
                if (!r.destroyed) Engine.SendMessage(r.gameObject, r.visible ? "OnBecameVisible" : "OnBecameInvisible", null);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
            colors = new Color[0];
        }

        public void MarkDynamic() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        [NonSerialized] bool instanced;

        public Mesh mesh
        {
            get
            {
                if (!instanced)
                {
                    instanced = true;
                    var m = new Mesh();
                    if (sharedMesh != null)
                    {
                        m.vertices = (Vector3[])sharedMesh.vertices.Clone();
                        m.triangles = (int[])sharedMesh.triangles.Clone();
                        m.uv = (Vector2[])sharedMesh.uv.Clone();
                        m.colors = (Color[])sharedMesh.colors.Clone();
                    }
                    sharedMesh = m;
                }
                return sharedMesh;
            }
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public int cullingMask = -1;
        public LightShadows shadows;
        public LightRenderMode renderMode;
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor = Color.black;
        public bool orthographic;
        internal float orthographicSize = 5f;
        public RenderingPath actualRenderingPath = RenderingPath.Forward;

        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    var cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }

        // an orthographic view of Screen size centred on the camera
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // For a perspective camera the field of view plays no part and points are not spread
            // with depth, unlike Unity, which projects through the perspective frustum.
            float unitsPerPixel = orthographic ? 2f * orthographicSize / Screen.height : 1f / Screen.height;
            var local = new Vector3((p.x - Screen.width / 2f) * unitsPerPixel, (p.y - Screen.height / 2f) * unitsPerPixel, p.z);
            return transform.TransformPoint(local);
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }

    public class ParticleSystem : Component
    {
        public bool playOnAwake = true;
        [NonSerialized] bool playing;
        [NonSerialized] internal int particleCount;

        public bool isPlaying
        {
            get { return playing; }
        }

        public void Play()
        {
            playing = true;
            foreach (var ps in gameObject.GetComponentsInChildren<ParticleSystem>())
            {
                if (ps != this) ps.playing = true;
            }
        }

        /// <summary>
        /// Only this system stops, unlike Unity's Stop, which by default also stops child systems,
        /// as Play here starts them.
        /// </summary>
        public void Stop()
        {
            playing = false;
        }

        /// <summary>
        /// Only this system's count is reset, unlike Unity's Clear, which by default also clears
        /// child systems.
        /// </summary>
        public void Clear()
        {
            particleCount = 0;
        }
    }
}
