// Stand-in for the game engine's renderer, audio and animation types. They keep what is set and draw or
// play nothing; a Mesh keeps its arrays so the game's meshing can be checked.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LightShadows { None, Hard, Soft }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public Vector3[] normals = new Vector3[0];
        public Color32[] colors32 = new Color32[0];
        public int vertexCount { get { return vertices.Length; } }
        public void Clear()
        {
            vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; uv2 = new Vector2[0];
            normals = new Vector3[0]; colors32 = new Color32[0];
        }
        /// <summary>
        /// Does nothing, and the stub keeps no bounds at all, unlike Unity, which recomputes the
        /// mesh's bounding volume from its vertices.
        /// </summary>
        public void RecalculateBounds() { }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        Color32[] mPixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>Keeps the pixels (bottom row first); Apply has nothing to upload them to.</summary>
        public void SetPixels32(Color32[] colors) { mPixels = colors; }
        public void Apply() { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        public Color color = Color.white;
        public Texture mainTexture;
        public Material() { }
        public Material(Material source) { color = source.color; mainTexture = source.mainTexture; name = source.name; }
        public void SetTextureOffset(string property, Vector2 offset) { offsets[property] = offset; }
        public void SetColor(string property, Color value) { colors[property] = value; if (property == "_Color") color = value; }
        public Color GetColor(string property) { Color c; return colors.TryGetValue(property, out c) ? c : color; }
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void Clear() { colors.Clear(); }
        public void AddColor(string property, Color value) { colors[property] = value; }
    }

    public class Renderer : Component
    {
        bool mEnabled = true;
        Material mMaterial;
        [NonSerialized] bool mOwnMaterial;
        public bool enabled { get { return mEnabled; } set { mEnabled = value; } }
        public Material sharedMaterial { get { return mMaterial; } set { mMaterial = value; mOwnMaterial = false; } }
        /// <summary>This renderer's own copy of its material, made on first use, as in the engine.</summary>
        public Material material
        {
            get
            {
                if (!mOwnMaterial && mMaterial != null) mMaterial = (Material)Engine.CloneAsset(mMaterial);
                mOwnMaterial = true;
                return mMaterial;
            }
            set { mMaterial = value; mOwnMaterial = true; }
        }
        public bool isPartOfStaticBatch;
        /// <summary>Nothing is culled here: an enabled renderer counts as seen.</summary>
        public bool isVisible { get { return mEnabled; } }
        public MaterialPropertyBlock propertyBlock;
        public void SetPropertyBlock(MaterialPropertyBlock block) { propertyBlock = block; }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh mMesh;
        [NonSerialized] bool mOwnMesh;
        public Mesh sharedMesh { get { return mMesh; } set { mMesh = value; mOwnMesh = false; } }
        /// <summary>This object's own copy of its mesh (a new one if it has none), made on first use, as in the engine.</summary>
        public Mesh mesh
        {
            get
            {
                if (mMesh == null) mMesh = new Mesh();
                else if (!mOwnMesh) mMesh = (Mesh)Engine.CloneAsset(mMesh);
                mOwnMesh = true;
                return mMesh;
            }
            set { mMesh = value; mOwnMesh = true; }
        }
    }

    public class MeshCollider : Component { }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public float spotAngle = 30f;
        public LightShadows shadows = LightShadows.None;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The camera rendering now; nothing renders here, so none.</summary>
        public static Camera current { get { return null; } }
        public static Camera main
        {
            get
            {
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                    if (((Camera)o).enabled && ((Camera)o).tag == "MainCamera") return (Camera)o;
                return null;
            }
        }

        public float GetScreenHeight() { return Screen.height; }

        // A simple pin-hole projection through the camera's transform.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = transform.InverseTransformPoint(p);
            float f = Screen.height * 0.5f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (local.z == 0) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
            return new Vector3(Screen.width * 0.5f + local.x * f / local.z, Screen.height * 0.5f + local.y * f / local.z, local.z);
        }
        public Ray ScreenPointToRay(Vector3 p)
        {
            float f = Screen.height * 0.5f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3((p.x - Screen.width * 0.5f) / f, (p.y - Screen.height * 0.5f) / f, 1f);
            // The ray starts at the camera's own position, unlike Unity, which starts it on the
            // camera's near clip plane.
            return new Ray(transform.position, transform.TransformDirection(local));
        }
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public float emissionRate = 10f;
        public Color startColor = Color.white;
        public bool isPlaying { get; private set; }
        public int particleCount { get; private set; }
        /// <summary>
        /// Particles never age or die in this stub, so particleCount only grows until Clear. In
        /// Unity, each particle is removed once its lifetime runs out, and Play also emits at the
        /// set rate.
        /// </summary>
        public void Emit(int count) { particleCount += count; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { particleCount = 0; }
    }

    /// <summary>Physics body: there is no physics here; it keeps its settings.</summary>
    public class Rigidbody : Component
    {
        public bool freezeRotation;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, unlike Unity, where it turns false once a clip that
        /// does not loop has played to its end.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class AudioReverbZone : Behaviour
    {
        public int reverb;
        public int reflections;
        public float reflectionsDelay;
        public float reverbDelay;
    }

    public class AnimationClip : Object { }

    public enum PlayMode { StopSameLayer, StopAll }

    public class AnimationState
    {
        public float speed = 1f;
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public AnimationState this[string name]
        {
            // Any name gets a state, made and kept on first use, unlike Unity, which gives null
            // for a name that has no clip.
            get { AnimationState s; if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState(); return s; }
        }
        public string playing;
        public bool isPlaying { get { return playing != null; } }
        /// <summary>
        /// Always returns true, even for a name with no clip, unlike Unity, which returns false
        /// then. Nothing ends on its own here, so isPlaying stays true until Stop.
        /// </summary>
        public bool Play(string name) { playing = name; return true; }
        public bool Play(string name, PlayMode mode) { playing = name; return true; }
        public void Stop() { playing = null; }
        public void CrossFade(string name) { playing = name; }
        public void CrossFade(string name, float fadeLength) { playing = name; }
        public void CrossFade(string name, float fadeLength, PlayMode mode) { playing = name; }
        public void Blend(string name, float targetWeight, float fadeLength) { playing = name; }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public bool richText = true;
        public int fontSize;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyle
    {
        public TextAnchor alignment;
    }

    // Immediate-mode GUI: nothing is drawn; the text of the labels, text areas and boxes drawn in the last
    // OnGUI pass is kept, so the host can show the screen.
    public static class GUI
    {
        static readonly List<string> drawing = new List<string>();
        public static string[] lastPass = new string[0];
        public static Color color = Color.white;
        public static void Box(Rect position, string text) { drawing.Add(text); }
        public static void Box(Rect position, string text, GUIStyle style) { drawing.Add(text); }
        public static void Label(Rect position, string text) { drawing.Add(text); }
        public static void Label(Rect position, string text, GUIStyle style) { drawing.Add(text); }
        public static string TextArea(Rect position, string text) { drawing.Add(text); return text; }
        public static string TextArea(Rect position, string text, GUIStyle style) { drawing.Add(text); return text; }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
        internal static void EndPass() { lastPass = drawing.ToArray(); drawing.Clear(); }
    }
}
