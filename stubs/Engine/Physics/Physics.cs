// Stand-in for the Unity engine's physics, only what the portals need: colliders with world
// boxes, a Rigidbody that holds its settings, and each frame OnTriggerEnter(Collider) on both
// objects when a trigger starts to overlap another collider.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>The world-space box around the collider's local box.</summary>
        public Bounds bounds => Renderer.WorldBox(transform, LocalBox());
        internal virtual Bounds LocalBox() => new Bounds(Vector3.zero, Vector3.one);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox() => new Bounds(center, size);
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBox() => new Bounds(center, new Vector3(2 * radius, Mathf.Max(height, 2 * radius), 2 * radius));
        /// <summary>Moves the object by motion; there is nothing here to collide with.</summary>
        public void Move(Vector3 motion) => transform.position += motion;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>Finds the pairs (one at least a trigger) whose world boxes overlap and sends
        /// OnTriggerEnter to both objects for each pair that did not overlap last frame.</summary>
        public static void Simulate(float step)
        {
            var all = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>()) if (c.enabled) all.Add(c);
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (!a.isTrigger && !b.isTrigger || a.gameObject == b.gameObject || !a.bounds.Intersects(b.bounds)) continue;
                    if (a.attachedRigidbody != null && a.attachedRigidbody == b.attachedRigidbody) continue;
                    var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    now.Add(pair);
                    if (touching.Contains(pair)) continue;
                    Send(a, b);
                    Send(b, a);
                }
            touching = now;
        }

        static void Send(Collider to, Collider other)
        {
            if (to == null || other == null) return;
            try { to.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver); }
            catch (TargetInvocationException e) { EngineLoop.Report(e.InnerException); }
        }
    }
}
