// Stand-in for the game engine (Unity): plain rigid-body physics and box triggers.
// Written from the game scripts' calls; no collisions between solid bodies.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public static class Physics {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Clear() { touching.Clear(); }

        /// <summary>
        /// Integrates every body, then sends OnTriggerEnter for each collider under a body that
        /// starts to overlap a trigger, to the trigger's object and to the body's object.
        /// </summary>
        internal static void Step(float dt) {
            foreach (Rigidbody rb in Runner.Live<Rigidbody>().ToList()) rb.Integrate(dt);

            List<Collider> colliders = Runner.Live<Collider>().ToList();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in colliders.Where(c => c.isTrigger)) {
                foreach (Collider body in colliders.Where(c => !c.isTrigger && c.attachedRigidbody != null)) {
                    if (trigger.bounds.Intersects(body.bounds)) now.Add((trigger, body));
                }
            }
            foreach ((Collider trigger, Collider body) in now.Where(p => !touching.Contains(p)).ToList()) {
                foreach (MonoBehaviour m in trigger.GetComponents<MonoBehaviour>()) Runner.Send(m, "OnTriggerEnter", body);
                foreach (MonoBehaviour m in body.attachedRigidbody.GetComponents<MonoBehaviour>()) Runner.Send(m, "OnTriggerEnter", trigger);
            }
            touching = now;
        }
    }

    public class Rigidbody : Component {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        Vector3 force, torque;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public Vector3 worldCenterOfMass { get { return transform.position; } }

        public void AddForceAtPosition(Vector3 f, Vector3 point) {
            force += f;
            torque += Vector3.Cross(point - worldCenterOfMass, f);
        }

        public Vector3 GetPointVelocity(Vector3 point) {
            return velocity + Vector3.Cross(angularVelocity, point - worldCenterOfMass);
        }

        /// <summary>
        /// A solid box's inertia, from the first solid box collider on or under the body.
        /// </summary>
        Vector3 Inertia() {
            BoxCollider box = GetComponentsInChildren<BoxCollider>().FirstOrDefault(b => !b.isTrigger);
            Vector3 s = box != null ? Vector3.Scale(box.size, box.transform.lossyScale) : Vector3.one;
            return new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
        }

        internal void Integrate(float dt) {
            if (!isKinematic) {
                velocity += (force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
                velocity *= 1f / (1f + drag * dt);
                Quaternion rot = rotation;
                Vector3 local = Quaternion.Inverse(rot) * torque;
                Vector3 inertia = Inertia();
                angularVelocity += rot * new Vector3(local.x / inertia.x, local.y / inertia.y, local.z / inertia.z) * dt;
                angularVelocity *= 1f / (1f + angularDrag * dt);
                // Spin is capped at 7 radians a second.
                if (angularVelocity.magnitude > 7f) angularVelocity = angularVelocity.normalized * 7f;
                position += velocity * dt;
                float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
                if (angle > 0) rotation = (Quaternion.AngleAxis(angle, angularVelocity) * rot).Normalized();
            }
            force = Vector3.zero;
            torque = Vector3.zero;
        }
    }

    public class Collider : Component {
        public bool isTrigger;

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider {
        public Vector3 size = Vector3.one;

        /// <summary>
        /// The box's world-space bounding box.
        /// </summary>
        public override Bounds bounds {
            get {
                Vector3 e = size / 2;
                List<Vector3> corners = new List<Vector3>();
                for (int i = 0; i < 8; i++) {
                    corners.Add(transform.TransformPoint(new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                }
                return Bounds.FromPoints(corners.ToArray());
            }
        }
    }
}
