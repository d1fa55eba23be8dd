// Plain stand-in for the Unity engine's camera, renderers, animator, audio, particles and assets
// (the engine is not part of this project). There is no rendering or sound: they hold their
// values; the camera projects orthographically; AudioSource (with the volume) and Animator
// remember what played.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5.0f;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        Vector2 ViewSize { get { return new Vector2(2 * orthographicSize * Screen.width / Screen.height, 2 * orthographicSize); } }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 p = transform.position;
            // These conversions ignore the camera's rotation and scale, unlike Unity, which uses
            // the camera's whole transform.
            return new Vector3(p.x + (v.x - 0.5f) * ViewSize.x, p.y + (v.y - 0.5f) * ViewSize.y, p.z + v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 p = transform.position;
            return new Vector3((w.x - p.x) / ViewSize.x + 0.5f, (w.y - p.y) / ViewSize.y + 0.5f, w.z - p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            return ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z));
        }
    }

    public class Sprite : Object
    {
        public Rect rect;
        public float pixelsPerUnit = 100;

        /// <summary>
        /// The bounds are always centred on zero, as if every sprite had a centred pivot; in Unity
        /// the centre follows the sprite's pivot.
        /// </summary>
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)); } }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a shader in this stub, unlike Unity, where Shader.Find returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material(Shader shader) { name = shader.name; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public int sortingLayerID;
        public string sortingLayerName = "Default";
        public int sortingOrder;

        public Bounds bounds { get { return new Bounds(transform.position, Vector3.Scale(LocalSize(), transform.lossyScale)); } }

        internal virtual Vector3 LocalSize() { return Vector3.zero; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        internal override Vector3 LocalSize() { return sprite != null ? sprite.bounds.size : Vector3.zero; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];

        public Gradient colorGradient = new Gradient();
        public int numCornerVertices;
        public float widthMultiplier = 1;

        public int positionCount { get { return points.Length; } set { System.Array.Resize(ref points, value); } }

        public void SetPositions(Vector3[] positions) { System.Array.Copy(positions, points, System.Math.Min(positions.Length, points.Length)); }

        public int GetPositions(Vector3[] positions)
        {
            int count = System.Math.Min(positions.Length, points.Length);
            System.Array.Copy(points, positions, count);
            return count;
        }
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    public class AnimationClip : Object
    {
        public float length;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        internal string state;

        public float speed = 1;
        public RuntimeAnimatorController runtimeAnimatorController;

        public void Play(string stateName) { state = stateName; }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out bool value) && value; }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1.0f;
    }

    public class AudioSource : Behaviour
    {
        internal readonly List<AudioClip> played = new List<AudioClip>();
        internal readonly List<float> playedVolumes = new List<float>();
        float startedAt, endsAt = -1;

        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float pitch = 1;
        public float volume = 1;

        /// <summary>
        /// The end time ignores pitch, so a clip counts as playing for exactly its length whatever
        /// the pitch; in Unity, pitch changes how fast the clip plays.
        /// </summary>
        public bool isPlaying { get { return endsAt >= 0 && (loop || Time.realTime < endsAt); } }

        public float time
        {
            get { return isPlaying ? Time.realTime - startedAt : 0; }
            set { startedAt = Time.realTime - value; endsAt = startedAt + (clip != null ? clip.length : 0); }
        }

        public void Play()
        {
            played.Add(clip);
            playedVolumes.Add(volume);
            startedAt = Time.realTime;
            endsAt = startedAt + (clip != null ? clip.length : 0);
        }

        public void Stop() { endsAt = -1; }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1.0f)
        {
            played.Add(oneShot);
            playedVolumes.Add(volume * volumeScale);
            if (oneShot != null)
            {
                endsAt = Mathf.Max(isPlaying ? endsAt : 0, Time.realTime + oneShot.length);
            }
        }
    }

    public class ParticleSystem : Component
    {
        float rate = 10;
        float orbital;
        internal bool playing;

        public void Play() { playing = true; }

        public EmissionModule emission { get { return new EmissionModule { system = this }; } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule { system = this }; } }

        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant) { this.constant = constant; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;

            public MinMaxCurve rateOverTime { get { return system.rate; } set { system.rate = value.constant; } }
        }

        public struct VelocityOverLifetimeModule
        {
            internal ParticleSystem system;

            public MinMaxCurve orbitalZ { get { return system.orbital; } set { system.orbital = value.constant; } }
        }
    }
}
