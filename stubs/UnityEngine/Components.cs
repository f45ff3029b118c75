// Stand-in for Unity's built-in components (Unity itself is absent): they hold their state; nothing is drawn or heard, and a body only moves by its velocity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    public enum AudioReverbPreset
    {
        Off,
        Generic,
        PaddedCell,
        Room,
        Bathroom,
        Livingroom,
        Stoneroom,
        Auditorium,
        Concerthall,
        Cave,
        Arena,
        Hangar,
        CarpetedHallway,
        Hallway,
        StoneCorridor,
        Alley,
        Forest,
        City,
        Mountains,
        Quarry,
        Plain,
        ParkingLot,
        SewerPipe,
        Underwater,
        Drugged,
        Dizzy,
        Psychotic,
        User
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic
    }

    public class Renderer : Component
    {
        Material[] list = new Material[0];
        MaterialPropertyBlock propertyBlock;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unity computes isVisible from culling and gives scripts no setter. Here it is a plain
        /// flag that starts true and changes only when a script sets it.
        /// </summary>
        public bool isVisible { get; set; } = true;
        public Bounds bounds { get; set; }
        public bool castShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get { return list.FirstOrDefault(); }
            set { sharedMaterials = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])list.Clone(); }
            set { list = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>As in Unity, the first read gives this renderer its own copies of its materials, which then are its shared ones too.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < list.Length; i++)
                    if (list[i] != null && list[i].instanceOwner != this)
                        list[i] = new Material(list[i]) { name = list[i].name + " (Instance)", instanceOwner = this };
                return (Material[])list.Clone();
            }
            set { sharedMaterials = value; }
        }

        public Material material
        {
            get { return materials.FirstOrDefault(); }
            set { sharedMaterial = value; }
        }

        /// <summary>Copies the block's values into the renderer (null clears them).</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlock = new MaterialPropertyBlock();
            propertyBlock.CopyFrom(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.CopyFrom(propertyBlock);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// Unity's SkinnedMeshRenderer also has its own mesh, bones and local bounds. This one adds
    /// nothing to Renderer.
    /// </summary>
    public class SkinnedMeshRenderer : Renderer
    {
    }

    /// <summary>
    /// Unity's TrailRenderer also has its trail time and widths. This one adds nothing to Renderer,
    /// so scripts that set those members have nothing to set.
    /// </summary>
    public class TrailRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>As in Unity, the first read gives this filter its own copy of its mesh (or a new empty one), which then is its shared one too.</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null || sharedMesh.instanceOwner != this)
                {
                    Mesh copy = sharedMesh != null ? (Mesh)Object.Instantiate(sharedMesh) : new Mesh();
                    copy.name = (sharedMesh != null ? sharedMesh.name : "") + " Instance";
                    copy.instanceOwner = this;
                    sharedMesh = copy;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }

    /// <summary>A camera's settings, with Unity's projection maths between world, viewport and screen (Screen.width/height,
    /// or the target texture's size). The camera looks along its transform's forward; its scale is ignored, as in Unity.</summary>
    public class Camera : Behaviour
    {
        float? aspectOverride;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }

        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); }
        }

        /// <summary>Unity 4's name for orthographic.</summary>
        public bool isOrthoGraphic
        {
            get { return orthographic; }
            set { orthographic = value; }
        }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                float xMin = Mathf.Clamp01(r.x), yMin = Mathf.Clamp01(r.y);
                float xMax = Mathf.Clamp01(r.x + r.width), yMax = Mathf.Clamp01(r.y + r.height);
                return new Rect(xMin * w, yMin * h, (xMax - xMin) * w, (yMax - yMin) * h);
            }
        }

        public float pixelWidth
        {
            get { return pixelRect.width; }
        }

        public float pixelHeight
        {
            get { return pixelRect.height; }
        }

        /// <summary>Width over height of the viewport, unless set; ResetAspect goes back to that.</summary>
        public float aspect
        {
            get
            {
                if (aspectOverride.HasValue)
                    return aspectOverride.Value;
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { aspectOverride = value; }
        }

        public void ResetAspect()
        {
            aspectOverride = null;
        }

        /// <summary>World to camera space, where the camera looks along -z (OpenGL's convention, as in Unity).</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                m.m20 = -m.m20;
                m.m21 = -m.m21;
                m.m22 = -m.m22;
                m.m23 = -m.m23;
                return m;
            }
        }

        /// <summary>
        /// Unity also lets scripts set projectionMatrix and undo that with ResetProjectionMatrix.
        /// Here there is no setter, so the matrix is rebuilt on every read from the current field
        /// of view or orthographic size, the aspect and the clip planes.
        /// </summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                var m = new Matrix4x4();
                float near = nearClipPlane, far = farClipPlane;
                if (orthographic)
                {
                    m.m00 = 1f / (orthographicSize * aspect);
                    m.m11 = 1f / orthographicSize;
                    m.m22 = -2f / (far - near);
                    m.m23 = -(far + near) / (far - near);
                    m.m33 = 1f;
                }
                else
                {
                    float cot = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                    m.m00 = cot / aspect;
                    m.m11 = cot;
                    m.m22 = -(far + near) / (far - near);
                    m.m23 = -2f * far * near / (far - near);
                    m.m32 = -1f;
                }
                return m;
            }
        }

        // Half the view's height and width at a distance in front of the camera.
        Vector2 HalfExtents(float distance)
        {
            float halfHeight = orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        /// <summary>Viewport x and y run 0..1 over the camera's rect; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtents(local.z);
            return new Vector3(0.5f + local.x / (2f * half.x), 0.5f + local.y / (2f * half.y), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents(position.z);
            var local = new Vector3((2f * position.x - 1f) * half.x, (2f * position.y - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        /// <summary>Screen pixels from the bottom left; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        /// <summary>A ray from the near plane through the screen point (along forward for an orthographic camera).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        /// <summary>Copies the other camera's settings, transform position and rotation, and layer, as Unity does.</summary>
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            depth = other.depth;
            cullingMask = other.cullingMask;
            rect = other.rect;
            targetTexture = other.targetTexture;
            aspectOverride = other.aspectOverride;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        /// <summary>Renders into the target texture in Unity; nothing is drawn here.</summary>
        public void Render()
        {
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The world axis-aligned box around the collider (a point at the transform for a plain Collider).</summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        /// <summary>Casts the ray against this collider only, whatever its layer; a ray that starts inside it does not hit it.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = default(RaycastHit);
            if (!IntersectRay(ray, distance, out float t, out Vector3 normal))
                return false;
            hitInfo = new RaycastHit { collider = this, distance = t, point = ray.origin + ray.direction * t, normal = normal };
            return true;
        }

        internal virtual bool IntersectRay(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            Bounds b = bounds;
            return IntersectBox(ray.origin, ray.direction, b.min, b.max, maxDistance, out distance, out normal);
        }

        // Slab test of origin + t * direction against an axis-aligned box, for 0 <= t <= maxT.
        internal static bool IntersectBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, float maxT, out float t, out Vector3 normal)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int enterAxis = 0;
            float enterSign = 0f;
            t = 0f;
            normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = direction[axis];
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < min[axis] || o > max[axis])
                        return false;
                    continue;
                }
                float t1 = (min[axis] - o) / d, t2 = (max[axis] - o) / d;
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > enter)
                {
                    enter = near;
                    enterAxis = axis;
                    enterSign = d > 0f ? -1f : 1f;
                }
                exit = Math.Min(exit, far);
            }
            if (enter > exit || enter < 0f || enter > maxT)
                return false;
            t = enter;
            normal[enterAxis] = enterSign;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Matrix4x4 toWorld = transform.localToWorldMatrix;
                Vector3 half = size * 0.5f;
                Vector3 min = Vector3.one * float.PositiveInfinity, max = Vector3.one * float.NegativeInfinity;
                for (int corner = 0; corner < 8; corner++)
                {
                    var local = new Vector3((corner & 1) == 0 ? -half.x : half.x, (corner & 2) == 0 ? -half.y : half.y, (corner & 4) == 0 ? -half.z : half.z);
                    Vector3 p = toWorld.MultiplyPoint3x4(center + local);
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        // The oriented box: the ray goes into the collider's local space, where the box is axis-aligned.
        internal override bool IntersectRay(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 scale = transform.lossyScale;
            if (scale.x == 0f || scale.y == 0f || scale.z == 0f)
                return false;
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 half = size * 0.5f;
            if (!IntersectBox(toLocal.MultiplyPoint3x4(ray.origin), toLocal.MultiplyVector(ray.direction), center - half, center + half, maxDistance, out distance, out Vector3 localNormal))
                return false;
            normal = transform.rotation * localNormal;
            return true;
        }
    }

    /// <summary>
    /// Unity's Light also has a type, a range, a spot angle and shadow settings. Here only
    /// intensity and colour are kept, and nothing is lit by them.
    /// </summary>
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }

    /// <summary>Play state follows real time: a clip plays for its length (scaled by pitch) unless it loops.</summary>
    public class AudioSource : Behaviour
    {
        bool playing;
        bool paused;
        float startedAt;
        float pausedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }

        static float Now
        {
            get { return Time.realtimeSinceStartup; }
        }

        public bool isPlaying
        {
            get
            {
                if (!playing || paused || clip == null)
                    return false;
                return loop || (Now - startedAt) * Math.Abs(pitch) < clip.length;
            }
        }

        public void Play()
        {
            if (paused && playing)
            {
                startedAt += Now - pausedAt;
                paused = false;
                return;
            }
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            playing = true;
            paused = false;
            startedAt = Now + Math.Max(0f, delay);
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        public void Pause()
        {
            if (playing && !paused)
            {
                paused = true;
                pausedAt = Now;
            }
        }

        /// <summary>Plays a clip over the current one in Unity; it changes no state here.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }

        void OnEnable()
        {
            if (playOnAwake && clip != null)
                Play();
        }

        void OnDisable()
        {
            Stop();
        }
    }

    public class AudioReverbFilter : Behaviour
    {
        public AudioReverbPreset reverbPreset { get; set; } = AudioReverbPreset.User;
        public float dryLevel { get; set; }
        public float room { get; set; } = -1000f;
        public float roomHF { get; set; } = -100f;
        public float roomLF { get; set; }
        public float roomRolloff { get; set; }
        public float decayTime { get; set; } = 1.49f;
        public float decayHFRatio { get; set; } = 0.83f;
        public float reflectionsLevel { get; set; } = -2602f;
        public float reflectionsDelay { get; set; } = 0.007f;
        public float reverbLevel { get; set; } = 200f;
        public float reverbDelay { get; set; } = 0.011f;
        public float hfReference { get; set; } = 5000f;
        public float lFReference { get; set; } = 250f;
        public float diffusion { get; set; } = 100f;
        public float density { get; set; } = 100f;
    }

    /// <summary>Play state follows game time: a system plays for duration + startLifetime unless it loops. No particles exist.</summary>
    public class ParticleSystem : Component
    {
        bool playing;
        bool paused;
        float startedAt;
        float pausedAt;

        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public float duration { get; set; } = 5f;
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public bool enableEmission { get; set; } = true;
        public float emissionRate { get; set; } = 10f;

        public bool isPlaying
        {
            get { return playing && !paused && (loop || Time.time - startedAt < duration + startLifetime); }
        }

        public bool isPaused
        {
            get { return playing && paused; }
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? new[] { this }.Concat(GetComponentsInChildren<ParticleSystem>().Where(p => p != this)) : new[] { this };
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.isPaused)
                    system.startedAt += Time.time - system.pausedAt;
                else if (!system.isPlaying)
                    system.startedAt = Time.time;
                system.playing = true;
                system.paused = false;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
                system.playing = system.paused = false;
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.isPlaying)
                {
                    system.paused = true;
                    system.pausedAt = Time.time;
                }
            }
        }

        /// <summary>Removes the particles in Unity; there are none here.</summary>
        public void Clear(bool withChildren = true)
        {
        }

        void Awake()
        {
            if (playOnAwake)
                Play(false);
        }
    }

    /// <summary>Forces change the velocity as one physics step would; nothing moves.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
                return;
            switch (mode)
            {
                case ForceMode.Force:
                    velocity += force * (Time.fixedDeltaTime / mass);
                    break;
                case ForceMode.Acceleration:
                    velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    velocity += force / mass;
                    break;
                case ForceMode.VelocityChange:
                    velocity += force;
                    break;
            }
        }

        /// <summary>The force's linear part; the torque it would add is not kept.</summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
        }

        /// <summary>A body that is not kinematic moves by its velocity, which gravity pulls down; nothing collides.</summary>
        internal void Simulate(float deltaTime)
        {
            if (isKinematic)
                return;
            if (useGravity)
                velocity += new Vector3(0f, -9.81f, 0f) * deltaTime;
            transform.position += velocity * deltaTime;
        }
    }
}
