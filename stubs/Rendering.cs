// Stand-in for Unity (UnityEngine core, particle and audio modules): cameras with their projection,
// renderers whose bounds are those of placeholder art, materials, textures, sprites, lights and audio
// sources. It draws nothing and plays no sound: a source only knows how long its clip plays. Not Unity's code.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Beyond camera projection, bounds and clip lengths, every setting here is only stored and
    /// read back, so changing shadows, materials, property blocks, lines or particle modules
    /// affects nothing else, unlike in Unity.
    /// </summary>
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        /// <summary>
        /// Unity takes the aspect from the camera's own viewport and lets it be set; here it is
        /// read-only and always 1920/1080, about 1.78.
        /// </summary>
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>Half the view's width and height at a depth in front of the camera.</summary>
        (float x, float y) HalfView(float depth)
        {
            var y = orthographic ? orthographicSize : depth * MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            return (y * aspect, y);
        }

        /// <summary>Pixels from the bottom left; z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            var half = HalfView(local.z);
            return new Vector3((local.x / half.x + 1f) * 0.5f * Screen.width, (local.y / half.y + 1f) * 0.5f * Screen.height, local.z);
        }

        /// <summary>The inverse of WorldToScreenPoint: a ray from the near plane through the pixel.</summary>
        public Ray ScreenPointToRay(Vector3 screen)
        {
            var half = HalfView(nearClipPlane);
            var local = new Vector3((screen.x / Screen.width * 2f - 1f) * half.x, (screen.y / Screen.height * 2f - 1f) * half.y, nearClipPlane);
            var origin = transform.position + transform.rotation * local;
            return new Ray(origin, orthographic ? transform.forward : transform.rotation * local);
        }
    }

    public class Renderer : Component
    {
        Material[] materials = Array.Empty<Material>();
        MaterialPropertyBlock properties = new();
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set { if (materials.Length == 0) materials = new[] { value }; else materials[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = (Material[])value.Clone();
        }

        /// <summary>Placeholder art: a unit cube through the transform.</summary>
        public virtual Bounds bounds => WorldBounds(transform, Vector3.zero, Vector3.one);

        public void GetPropertyBlock(MaterialPropertyBlock block) => block.CopyFrom(properties);
        public void SetPropertyBlock(MaterialPropertyBlock block) => properties.CopyFrom(block);

        internal override Component CloneBuiltIn()
        {
            var copy = (Renderer)base.CloneBuiltIn();
            copy.materials = (Material[])materials.Clone();
            copy.properties = new MaterialPropertyBlock();
            copy.properties.CopyFrom(properties);
            return copy;
        }

        /// <summary>The world-axis box around a local box seen through a transform.</summary>
        internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
        {
            var result = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (var i = 0; i < 8; i++)
                result.Encapsulate(t.TransformPoint(center + Vector3.Scale(size * 0.5f,
                    new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f))));
            return result;
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public override Bounds bounds => sprite ? WorldBounds(transform, sprite.bounds.center, sprite.bounds.size) : new Bounds(transform.position, Vector3.zero);
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] positions = Array.Empty<Vector3>();
        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        internal override Component CloneBuiltIn()
        {
            var copy = (LineRenderer)base.CloneBuiltIn();
            copy.positions = (Vector3[])positions.Clone();
            return copy;
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemShapeType { Sphere, Hemisphere, Cone, Box }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh }

    /// <summary>Keeps its settings and whether it plays; no particle is simulated.</summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct Burst
        {
            public float time;
            public short count;
            public Burst(float time, short count) { this.time = time; this.count = count; }
        }

        public sealed class MainModule
        {
            public bool playOnAwake { get; set; } = true;
            public bool loop { get; set; } = true;
            public float duration { get; set; } = 5f;
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public bool startRotation3D { get; set; }
            public MinMaxCurve startRotation { get; set; }
            public MinMaxCurve gravityModifier { get; set; }
            public int maxParticles { get; set; } = 1000;
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
        }

        public sealed class EmissionModule
        {
            public MinMaxCurve rateOverTime { get; set; } = 10f;
            public Burst[] bursts { get; private set; } = Array.Empty<Burst>();
            public void SetBursts(Burst[] value) => bursts = (Burst[])value.Clone();
        }

        public sealed class ShapeModule
        {
            public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
            public Vector3 scale { get; set; } = Vector3.one;
        }

        public sealed class RotationOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve z { get; set; }
        }

        public MainModule main { get; } = new();
        public EmissionModule emission { get; } = new();
        public ShapeModule shape { get; } = new();
        public RotationOverLifetimeModule rotationOverLifetime { get; } = new();
        /// <summary>
        /// Unity starts a system whose playOnAwake is set when it awakes; here isPlaying stays
        /// false until Play is called.
        /// </summary>
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        /// <summary>
        /// Both arguments are ignored: Unity's StopEmittingAndClear removes live particles and
        /// withChildren reaches child systems, but here only isPlaying changes.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) => isPlaying = false;
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Mesh mesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        /// <summary>
        /// Unity rejects indices outside the vertices or a length that is not a multiple of three;
        /// this setter stores anything, and RecalculateNormals then skips a trailing partial
        /// triangle and throws on a bad index.
        /// </summary>
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Vector3[] normals { get; private set; } = Array.Empty<Vector3>();

        /// <summary>Each vertex's normal is the sum of its triangles' faces, normalised.</summary>
        public void RecalculateNormals()
        {
            var sum = new Vector3[vertices.Length];
            for (var i = 0; i + 2 < triangles.Length; i += 3)
            {
                var (a, b, c) = (triangles[i], triangles[i + 1], triangles[i + 2]);
                var face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                sum[a] += face; sum[b] += face; sum[c] += face;
            }
            for (var i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
            normals = sum;
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Unity returns null for a name with no shader; this always returns a new shader by that
        /// name, so a misspelt name goes unnoticed.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, Color> colors = new();
        public Material(Shader shader) => name = shader ? shader.name : "";
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : default;
        public void SetColor(string property, Color value) => colors[property] = value;
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> values = new();
        public void SetColor(string property, Color value) => values[property] = value;
        public void SetTexture(string property, Texture value) => values[property] = value;
        public void SetFloat(string property, float value) => values[property] = value;
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            foreach (var pair in other.values) values[pair.Key] = pair.Value;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4) { name = "UnityWhite" };
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Bounds bounds { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
            var center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0f);
            return new Sprite { texture = texture, bounds = new Bounds(center, size) };
        }
    }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Plays nothing: it only knows, in unscaled time, how long its clips would sound.</summary>
    public sealed class AudioSource : Behaviour
    {
        float playing, oneShots;
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying => isActiveAndEnabled && Time.unscaledTime < MathF.Max(playing, oneShots);

        public void Play()
        {
            if (!clip || !isActiveAndEnabled) return;
            // The end time uses the clip's length alone; pitch, which in Unity speeds or slows
            // playback and so changes how long it sounds, is ignored here.
            playing = loop ? float.PositiveInfinity : Time.unscaledTime + clip.length;
            StandIn.RaisePlayed(this, clip);
        }

        public void PlayOneShot(AudioClip shot)
        {
            if (!shot || !isActiveAndEnabled) return;
            oneShots = MathF.Max(oneShots, Time.unscaledTime + shot.length);
            StandIn.RaisePlayed(this, shot);
        }

        public void Stop() => playing = oneShots = 0f;
    }
}
