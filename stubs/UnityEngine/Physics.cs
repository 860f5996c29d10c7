// Stand-in for Unity's physics, plainly: written for this project, not Unity's code. A collider's world box is its
// BoxCollider center/size (other colliders: a unit box) under its transform; each step non-kinematic bodies move by velocity
// and gravity, and overlapping colliders where one side has a Rigidbody get the trigger or collision messages.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }
    /// <summary>
    /// Only the collider is filled in here, whereas Unity's RaycastHit also reports the hit point,
    /// normal and distance.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider;
    }
    /// <summary>
    /// Only a normal is carried here, whereas Unity's ContactPoint also gives the contact point and
    /// the two colliders involved.
    /// </summary>
    public struct ContactPoint
    {
        public Vector3 normal;
    }
    public class Collision
    {
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders()
        {
            return Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled && !c.destroyed).ToList();
        }
        static bool Overlap(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax)
        {
            return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
        }

        /// <summary>
        /// No collision response is applied in this stub, so overlapping solid colliders pass
        /// through each other rather than being pushed apart as in Unity. OnCollisionStay is never
        /// sent either, unlike Unity, which sends it every physics step while bodies stay in
        /// contact.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToList())
            {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                rb.transform.position += rb.velocity * dt;
            }
            List<Collider> all = Colliders();
            var boxes = new Dictionary<Collider, (Vector3, Vector3)>();
            foreach (Collider c in all) { Vector3 min, max; c.WorldBox(out min, out max); boxes[c] = (min, max); }
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider a in all.Where(c => c.attachedRigidbody != null))
                foreach (Collider b in all)
                {
                    if (a == b || a.attachedRigidbody == b.attachedRigidbody || now.Contains((b, a))) continue;
                    if (Overlap(boxes[a].Item1, boxes[a].Item2, boxes[b].Item1, boxes[b].Item2)) now.Add((a, b));
                }
            foreach (var pair in now)
            {
                bool trigger = pair.Item1.isTrigger || pair.Item2.isTrigger;
                if (!touching.Contains(pair)) Notify(pair.Item1, pair.Item2, trigger ? "OnTriggerEnter" : "OnCollisionEnter", boxes);
                else if (trigger) Notify(pair.Item1, pair.Item2, "OnTriggerStay", boxes);
            }
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToList())
            {
                if (pair.Item1.destroyed || pair.Item2.destroyed) continue;
                Notify(pair.Item1, pair.Item2, pair.Item1.isTrigger || pair.Item2.isTrigger ? "OnTriggerExit" : "OnCollisionExit", boxes);
            }
            touching = now;
        }

        static void Notify(Collider a, Collider b, string message, Dictionary<Collider, (Vector3, Vector3)> boxes)
        {
            Send(a, b, message, boxes);
            if (!a.destroyed && !b.destroyed) Send(b, a, message, boxes);
        }
        static void Send(Collider self, Collider other, string message, Dictionary<Collider, (Vector3, Vector3)> boxes)
        {
            object arg = other;
            if (message.StartsWith("OnCollision"))
            {
                Vector3 normal = Vector3.up;
                (Vector3, Vector3) sb, ob;
                if (boxes.TryGetValue(self, out sb) && boxes.TryGetValue(other, out ob))
                {
                    Vector3 d = (sb.Item1 + sb.Item2) * 0.5f - (ob.Item1 + ob.Item2) * 0.5f;
                    Vector3 pen = Vector3.Min(sb.Item2, ob.Item2) - Vector3.Max(sb.Item1, ob.Item1);
                    normal = pen.x <= pen.y && pen.x <= pen.z ? new Vector3(Mathf.Sign(d.x), 0, 0)
                        : pen.y <= pen.z ? new Vector3(0, Mathf.Sign(d.y), 0) : new Vector3(0, 0, Mathf.Sign(d.z));
                }
                arg = new Collision { collider = other, contacts = new[] { new ContactPoint { normal = normal } } };
            }
            Engine.Send(self.gameObject, message, arg);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) Engine.Send(rb.gameObject, message, arg);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float distance) { RaycastHit h; return Raycast(origin, direction, out h, distance); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance) { return Raycast(origin, direction, out hit, distance, DefaultRaycastLayers); }
        /// <summary>The nearest non-trigger box that the ray enters within the distance (boxes holding the origin are not hit).</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask)
        {
            hit = new RaycastHit();
            Vector3 dir = direction.normalized;
            float best = distance;
            foreach (Collider c in Colliders())
            {
                // Trigger colliders are always skipped here, whereas Unity's Raycast hits triggers
                // unless Physics.queriesHitTriggers is turned off.
                if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Vector3 min, max;
                c.WorldBox(out min, out max);
                float tmin = 0, tmax = float.MaxValue;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Mathf.Abs(dir[i]) < 1e-6f) { miss = origin[i] < min[i] || origin[i] > max[i]; continue; }
                    float t1 = (min[i] - origin[i]) / dir[i], t2 = (max[i] - origin[i]) / dir[i];
                    tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
                    tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
                    miss = tmin > tmax;
                }
                if (miss || tmin <= 0 || tmin > best) continue;
                best = tmin;
                hit = new RaycastHit { collider = c };
            }
            return hit.collider != null;
        }
    }
}
