// Stand-in for Unity's built-in components (renderers, colliders, rigidbody, camera, audio, animation, particles): written
// for this project, not Unity's code. Nothing is drawn or heard: playing marks a clip as playing for its length.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material mat;
        public bool enabled = true;
        public Material sharedMaterial;
        public Material[] sharedMaterials = new Material[0];
        public Material material
        {
            get
            {
                // The copy keeps the shared material's name, where Unity names it with "
                // (Instance)" added.
                if (mat == null) { mat = sharedMaterial != null ? new Material(sharedMaterial) : new Material { name = name }; sharedMaterial = mat; }
                return mat;
            }
            set { mat = value; sharedMaterial = value; }
        }
        public Material[] materials
        {
            // Returns the shared array itself, not copies as Unity makes, so changing one of these
            // materials changes the shared one.
            get { return sharedMaterials.Length > 0 ? sharedMaterials : new[] { material }; }
        }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Returns the shared mesh itself, where Unity gives the filter its own copy on first use.
        /// </summary>
        public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh { name = name }); } set { sharedMesh = value; } }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        /// <summary>The world box: a BoxCollider's center/size, other colliders a unit box, under the transform.</summary>
        internal virtual void WorldBox(out Vector3 min, out Vector3 max)
        {
            Box(Vector3.zero, Vector3.one, out min, out max);
        }
        protected void Box(Vector3 center, Vector3 size, out Vector3 min, out Vector3 max)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1) - new Vector3(0.5f, 0.5f, 0.5f);
                Vector3 p = m.MultiplyPoint3x4(center + Vector3.Scale(corner, size));
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
        }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override void WorldBox(out Vector3 min, out Vector3 max) { Box(center, size, out min, out max); }
    }

    public enum ForceMode { Force, Acceleration, Impulse }
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic, useGravity = true;
        public float mass = 1;
        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            switch (mode)
            {
                // Velocity changes at once, not at the next physics step as in Unity. With
                // fixedDeltaTime 0.02 and mass 2, a force of 10 adds 0.1.
                case ForceMode.Force: velocity += force * (Time.fixedDeltaTime / mass); break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
            }
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        /// <summary>
        /// Ignores whether the camera is enabled, which Unity requires.
        /// </summary>
        public static Camera main { get { return FindObjectsOfType(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.tag == "MainCamera"); } }
        public Ray ScreenPointToRay(Vector3 p)
        {
            // No projection or field of view is used. The screen centre gives the camera's forward
            // axis, and a corner gives (±0.5, ±0.5, 1) normalised, in camera space.
            return new Ray(transform.position, transform.rotation * new Vector3(p.x / Screen.width - 0.5f, p.y / Screen.height - 0.5f, 1).normalized);
        }
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] float playStart = -1, pausedAt = -1;
        public AudioClip clip;
        public bool loop, playOnAwake = true, mute;
        public float volume = 1, pitch = 1;
        /// <summary>Playing until the clip's length has passed (real time), unless looping.</summary>
        public bool isPlaying
        {
            get
            {
                if (playStart < 0 || pausedAt >= 0) return false;
                return clip != null && (loop || Time.realtimeSinceStartup - playStart < clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f));
            }
        }
        public float time { get { return playStart < 0 ? 0 : (pausedAt >= 0 ? pausedAt : Time.realtimeSinceStartup) - playStart; } }
        public void Play() { if (clip != null) { playStart = Time.realtimeSinceStartup; pausedAt = -1; } }
        public void Stop() { playStart = -1; pausedAt = -1; }
        public void Pause() { if (isPlaying) pausedAt = Time.realtimeSinceStartup; }
    }

    public class TrackedReference
    {
        public static implicit operator bool(TrackedReference r) { return r != null; }
    }
    public sealed class AnimationState : TrackedReference
    {
        internal Animation owner;
        internal float startTime = -1;
        public AnimationClip clip;
        public string name;
        public float speed = 1;
        public bool enabled;
        public WrapMode wrapMode;
        public float length { get { return clip.length; } }
        public float time { get { return startTime < 0 ? 0 : (Time.time - startTime) * speed; } set { startTime = Time.time - value / (speed == 0 ? 1 : speed); } }
        public void AddMixingTransform(Transform mix) { }
        internal bool playing
        {
            get { return enabled && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever || (owner.wrapMode == WrapMode.Loop && wrapMode == WrapMode.Default) || speed == 0 || time < length); }
        }
    }
    public enum PlayMode { StopSameLayer = 0 }
    /// <summary>Clips by name; a state that the (missing) art does not hold answers as a blank one-second clip.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        public List<AnimationClip> clips = new List<AnimationClip>();
        public WrapMode wrapMode;
        [NonSerialized] Dictionary<string, AnimationState> states;

        Dictionary<string, AnimationState> States
        {
            get
            {
                if (states != null) return states;
                states = new Dictionary<string, AnimationState>();
                foreach (AnimationClip c in clips.Concat(new[] { clip }).Where(c => c != null)) Add(c, c.name);
                return states;
            }
        }
        AnimationState Add(AnimationClip c, string n)
        {
            return States[n] = new AnimationState { owner = this, clip = c, name = n, wrapMode = c.wrapMode };
        }
        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                return States.TryGetValue(name, out s) ? s : Add(new AnimationClip { name = name }, name);
            }
        }
        public bool isPlaying { get { return States.Values.Any(s => s.playing); } }
        public bool IsPlaying(string name) { AnimationState s; return States.TryGetValue(name, out s) && s.playing; }
        public void AddClip(AnimationClip c, string name) { if (c != null) Add(c, name); }
        public void RemoveClip(AnimationClip c) { foreach (var p in States.Where(p => p.Value.clip == c).ToList()) States.Remove(p.Key); }
        public void RemoveClip(string name) { States.Remove(name); }
        public AnimationClip GetClip(string name) { AnimationState s; return States.TryGetValue(name, out s) ? s.clip : null; }
        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string name) { return Play(name, PlayMode.StopSameLayer); }
        /// <summary>
        /// Always gives true, even for a name no clip has, where Unity gives false.
        /// </summary>
        public bool Play(string name, PlayMode mode)
        {
            AnimationState s = this[name];
            foreach (AnimationState o in States.Values) if (o != s) o.enabled = false;
            s.enabled = true;
            s.time = 0;
            return true;
        }
        public void CrossFade(string name) { Play(name); }
        /// <summary>
        /// No fade: the state starts at once, and fadeLength is ignored.
        /// </summary>
        public void CrossFade(string name, float fadeLength) { Play(name); }
        public void Blend(string name) { AnimationState s = this[name]; if (!s.enabled) { s.enabled = true; s.time = 0; } }
        public void Stop() { foreach (AnimationState s in States.Values) s.enabled = false; }
        public void Stop(string name) { AnimationState s; if (States.TryGetValue(name, out s)) s.enabled = false; }
        public IEnumerator GetEnumerator() { return States.Values.ToList().GetEnumerator(); }
    }

    public class ParticleSystem : Component
    {
        [NonSerialized] float playStart = -1;
        public float duration = 1, startDelay, startSize = 1;
        public Color startColor = Color.white;
        public bool loop = true;
        public bool isPlaying { get { return playStart >= 0 && (loop || Time.time - playStart < startDelay + duration); } }
        public void Play() { playStart = Time.time; }
        public void Stop() { playStart = -1; }
        public void Clear() { }
        public void Emit(int count) { }
    }
    public class ParticleEmitter : Component
    {
        public bool emit = true;
    }

    public class GUI
    {
        /// <summary>
        /// Never reports a click, where Unity's gives true on the frame the button is clicked.
        /// </summary>
        public static bool Button(Rect position, string text) { return false; }
        public static void Label(Rect position, string text) { }
    }
}
