// Stand-in for Unity's UnityEngine.Rigidbody2D (plain, headless): velocity, gravity, forces and drag integrated into the transform each fixed step.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }

    /// <summary>The transform is the body's pose: it is read at each step and written back, so moving the transform teleports the body.</summary>
    public sealed class Rigidbody2D : Component
    {
        private Vector2 force, pendingPosition;
        private float torque, pendingRotation;
        private bool movePending, rotatePending;

        /// <summary>Kinematic bodies ignore gravity and forces and move only by their velocity or MovePosition/MoveRotation.</summary>
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        /// <summary>Degrees per second, counter-clockwise.</summary>
        public float angularVelocity { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }

        /// <summary>World position of the transform.</summary>
        public Vector2 position => transform.position;

        /// <summary>World z rotation of the transform, degrees.</summary>
        public float rotation => transform.eulerAngles.z;

        /// <summary>A force (mass × acceleration) applied over the next step.</summary>
        public void AddForce(Vector2 f) { force += f; }

        /// <summary>A force given in the body's own axes.</summary>
        public void AddRelativeForce(Vector2 f) { force += (Vector2)(Quaternion.AngleAxis(rotation, Vector3.forward) * (Vector3)f); }

        public void AddTorque(float t) { torque += t; }

        /// <summary>The body is placed there at the next step (instead of moving by its velocity).</summary>
        public void MovePosition(Vector2 p) { pendingPosition = p; movePending = true; }

        public void MoveRotation(float angle) { pendingRotation = angle; rotatePending = true; }

        internal bool Dynamic => !isKinematic;

        internal float Mass => Math.Max(mass, 0.0001f);

        internal bool Frozen(RigidbodyConstraints2D c) { return (constraints & c) != 0; }

        /// <summary>The displacement with the frozen axes removed.</summary>
        internal Vector2 Constrain(Vector2 d)
        {
            return new Vector2(Frozen(RigidbodyConstraints2D.FreezePositionX) ? 0f : d.x, Frozen(RigidbodyConstraints2D.FreezePositionY) ? 0f : d.y);
        }

        internal void Translate(Vector2 d)
        {
            if (d.x == 0f && d.y == 0f) return;
            var p = transform.position;
            transform.position = new Vector3(p.x + d.x, p.y + d.y, p.z);
        }

        internal void Rotate(float degrees)
        {
            if (degrees != 0f) transform.rotation = Quaternion.AngleAxis(degrees, Vector3.forward) * transform.rotation;
        }

        /// <summary>Moment of inertia from the size of the body's first collider (a box of that size), or the mass alone.</summary>
        private float Inertia()
        {
            var c = GetComponent<Collider2D>();
            var s = c == null ? Vector3.zero : c.bounds.size;
            return Mass * Math.Max((s.x * s.x + s.y * s.y) / 12f, 0.01f);
        }

        /// <summary>One step: pending moves, then (dynamic) gravity, forces and drag into the velocity, then the velocity into the pose.</summary>
        internal void Integrate(float dt)
        {
            if (Dynamic)
            {
                var v = velocity + (Physics2D.gravity * gravityScale + force / Mass) * dt;
                velocity = v * (1f / (1f + dt * drag));
                float w = angularVelocity + torque / Inertia() * Mathf.Rad2Deg * dt;
                angularVelocity = w * (1f / (1f + dt * angularDrag));
            }
            force = Vector2.zero;
            torque = 0f;
            velocity = Constrain(velocity);
            if (Frozen(RigidbodyConstraints2D.FreezeRotation)) angularVelocity = 0f;

            if (movePending)
            {
                var p = transform.position;
                transform.position = new Vector3(pendingPosition.x, pendingPosition.y, p.z);
            }
            else Translate(velocity * dt);
            if (rotatePending) Rotate(Physics2D.DeltaAngle(rotation, pendingRotation));
            else Rotate(angularVelocity * dt);
            movePending = rotatePending = false;
        }
    }
}
