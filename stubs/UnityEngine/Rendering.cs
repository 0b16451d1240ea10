// Stand-in for the Unity engine (UnityEngine): cameras, renderers and materials as plain values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private const float NearClipPlane = 0.3f;

        private float fieldOfViewValue = 60f;
        private Color backgroundColorValue = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

        // The enabled camera tagged "MainCamera"; failing that, the first enabled camera.
        public static Camera main
        {
            // The fallback is this stub's own: Unity gives null when no enabled camera carries the
            // MainCamera tag.
            get
            {
                Camera[] cameras = Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                return cameras.FirstOrDefault(c => c.gameObject.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
            }
        }

        public float fieldOfView
        {
            get { return fieldOfViewValue; }
            set { fieldOfViewValue = value; }
        }

        public Color backgroundColor
        {
            get { return backgroundColorValue; }
            set { backgroundColorValue = value; }
        }

        /// <summary>
        /// Always the full screen here; in Unity these follow the camera's viewport rect, so a
        /// camera that draws to part of the screen gets other numbers.
        /// </summary>
        public int pixelWidth { get { return Screen.width; } }

        public int pixelHeight { get { return Screen.height; } }

        // A perspective camera looking along its transform's forward (+z) axis.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = position.z * (float)Math.Tan(fieldOfViewValue * Math.PI / 360.0);
            float halfWidth = halfHeight * pixelWidth / pixelHeight;
            Vector3 local = new Vector3(
                (position.x / pixelWidth * 2f - 1f) * halfWidth,
                (position.y / pixelHeight * 2f - 1f) * halfHeight,
                position.z);
            return transform.position + Rotate(transform.rotation, local);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            // The ray keeps only its origin on a fixed near plane of 0.3, Unity's default near
            // clip distance; Unity's ray also carries a direction, and its near plane can be set.
            return new Ray(ScreenToWorldPoint(new Vector3(pos.x, pos.y, NearClipPlane)));
        }

        private static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Cross(u, v) * 2f;
            return v + t * q.w + Cross(u, t);
        }

        private static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }
    }

    public class Material : Object
    {
        private const string MainTex = "_MainTex";
        private const string MainColor = "_Color";

        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        // The renderer that made this material its own copy (Renderer.material).
        internal Renderer instanceOwner;

        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            textures = new Dictionary<string, Texture>(source.textures);
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            offsets = new Dictionary<string, Vector2>(source.offsets);
        }

        public Texture mainTexture
        {
            get
            {
                Texture t;
                return textures.TryGetValue(MainTex, out t) ? t : null;
            }
            set { textures[MainTex] = value; }
        }

        public Color color
        {
            get
            {
                Color c;
                return colors.TryGetValue(MainColor, out c) ? c : Color.white;
            }
            set { colors[MainColor] = value; }
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public void SetInt(string name, int value)
        {
            floats[name] = value;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            offsets[name] = value;
        }
    }

    public class Mesh : Object
    {
    }

    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set { enabledValue = value; }
        }

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { SetFirst(value); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // As in Unity, reading material(s) gives this renderer its own copies of the shared materials.
        // A renderer without any material gets a blank one, since the project has no art.
        public Material material
        {
            get
            {
                if (shared.Length == 0)
                {
                    shared = new Material[] { new Material() };
                }
                OwnCopy(0);
                return shared[0];
            }
            set { SetFirst(value); }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < shared.Length; i++)
                {
                    OwnCopy(i);
                }
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; }
        }

        private void OwnCopy(int i)
        {
            Material m = shared[i];
            if (m != null && !ReferenceEquals(m.instanceOwner, this))
            {
                Material copy = new Material(m);
                copy.name = m.name + " (Instance)";
                copy.instanceOwner = this;
                shared[i] = copy;
            }
        }

        private void SetFirst(Material value)
        {
            if (shared.Length == 0)
            {
                shared = new Material[1];
            }
            shared[0] = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        private Sprite spriteValue;

        public Sprite sprite
        {
            get { return spriteValue; }
            set { spriteValue = value; }
        }
    }

    public class TextMesh : Component
    {
    }

    // Nothing is simulated: a particle system never plays.
    public class ParticleSystem : Component
    {
        private float startLifetimeValue = 5f;
        private float timeValue;

        public bool isPlaying { get { return false; } }

        public float startLifetime
        {
            get { return startLifetimeValue; }
            set { startLifetimeValue = value; }
        }

        public float time
        {
            get { return timeValue; }
            set { timeValue = value; }
        }
    }

    public class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public class Gizmos
    {
        private static Color colorValue = Color.white;

        public static Color color
        {
            get { return colorValue; }
            set { colorValue = value; }
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }
}
