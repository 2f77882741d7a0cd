// Stand-in for Unity's UnityEngine.Joint2D, AnchoredJoint2D, HingeJoint2D, SpringJoint2D and JointMotor2D (plain, headless): settings as data, a simple follow.
using System;

namespace UnityEngine
{
    public struct JointMotor2D
    {
        /// <summary>Degrees per second.</summary>
        public float motorSpeed { get; set; }
    }

    /// <summary>Joined bodies do not touch each other unless enableCollision. No solver: see Solve of each joint.</summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class Joint2D : Behaviour
    {
        private Rigidbody2D m_connectedBody;

        public Rigidbody2D connectedBody
        {
            get => m_connectedBody;
            set
            {
                m_connectedBody = value;
                if (Object.Alive(value) && Object.Alive(body)) Connected();
            }
        }

        public bool enableCollision { get; set; }

        internal Rigidbody2D body => GetComponent<Rigidbody2D>();

        /// <summary>A body was connected: auto-configured settings are taken from the current poses.</summary>
        internal virtual void Connected() { }

        /// <summary>One fixed step, after the bodies moved.</summary>
        internal virtual void Solve(float dt) { }

        /// <summary>Moves the body by d (its free axes) and removes its velocity against d.</summary>
        internal static void Follow(Rigidbody2D rb, Vector2 d)
        {
            d = rb.Constrain(d);
            if (d.sqrMagnitude < 1e-12f) return;
            rb.Translate(d);
            Vector2 n = d.normalized, v = rb.velocity;
            float against = Vector2.Dot(v, n);
            if (against < 0f) rb.velocity = v - n * against;
        }
    }

    /// <summary>anchor is in this object's local space, connectedAnchor in the connected object's.</summary>
    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
        /// <summary>When set, connecting a body puts connectedAnchor where anchor is now.</summary>
        public bool autoConfigureConnectedAnchor { get; set; } = true;

        internal Vector2 AnchorWorld => transform.TransformPoint(anchor);
        internal Vector2 ConnectedWorld => connectedBody.transform.TransformPoint(connectedAnchor);

        internal override void Connected()
        {
            if (autoConfigureConnectedAnchor) connectedAnchor = connectedBody.transform.InverseTransformPoint(AnchorWorld);
        }

        /// <summary>Both bodies alive and active, and the one that moves: the connected body if dynamic, else this one if dynamic.</summary>
        internal Rigidbody2D Mover()
        {
            Rigidbody2D a = body, b = connectedBody;
            if (!Object.Alive(a) || !Object.Alive(b) || !b.gameObject.activeInHierarchy) return null;
            return b.Dynamic ? b : a.Dynamic ? a : null;
        }
    }

    /// <summary>
    /// Each step the moving body (see Mover) is placed so the two anchors meet; with useMotor it first turns by
    /// motorSpeed × dt (so jointAngle grows by that), which swings the connected body around the pivot.
    /// </summary>
    public sealed class HingeJoint2D : AnchoredJoint2D
    {
        private float referenceAngle;

        public bool useMotor { get; set; }
        public JointMotor2D motor { get; set; }

        /// <summary>Connected body's rotation minus this body's, less that difference when it was connected; -180..180 degrees.</summary>
        public float jointAngle => Physics2D.DeltaAngle(referenceAngle + body.rotation, Object.Alive(connectedBody) ? connectedBody.rotation : 0f);

        internal override void Connected()
        {
            base.Connected();
            referenceAngle = connectedBody.rotation - body.rotation;
        }

        internal override void Solve(float dt)
        {
            var mover = Mover();
            if (mover == null) return;
            bool connectedMoves = mover == connectedBody;
            if (useMotor && !mover.Frozen(RigidbodyConstraints2D.FreezeRotation))
                mover.Rotate((connectedMoves ? 1f : -1f) * motor.motorSpeed * dt);
            Vector2 gap = AnchorWorld - ConnectedWorld;
            Follow(mover, connectedMoves ? gap : -gap);
        }
    }

    /// <summary>
    /// A damped spring between the anchors: each step the dynamic bodies' velocities change by
    /// m·ω²·(length - distance) + 2·m·dampingRatio·ω·(stretch speed), with ω = 2π·frequency (frequency 0: no force).
    /// </summary>
    public sealed class SpringJoint2D : AnchoredJoint2D
    {
        public SpringJoint2D() { autoConfigureConnectedAnchor = false; }

        public float distance { get; set; } = 1f;
        public float dampingRatio { get; set; }
        public float frequency { get; set; } = 1f;
        /// <summary>When set, connecting a body sets distance to the current length.</summary>
        public bool autoConfigureDistance { get; set; } = true;

        internal override void Connected()
        {
            base.Connected();
            if (autoConfigureDistance) distance = (ConnectedWorld - AnchorWorld).magnitude;
        }

        internal override void Solve(float dt)
        {
            if (Mover() == null || frequency <= 0f) return;
            Rigidbody2D a = body, b = connectedBody;
            Vector2 d = ConnectedWorld - AnchorWorld;
            float length = d.magnitude;
            if (length < 1e-5f) return;
            Vector2 n = d / length;
            float ia = a.Dynamic ? 1f / a.Mass : 0f, ib = b.Dynamic ? 1f / b.Mass : 0f;
            float m = 1f / (ia + ib);
            float w = Math.Min(2f * Mathf.PI * frequency, 1f / dt);   // kept stable for the step
            float stretchSpeed = Vector2.Dot(b.velocity - a.velocity, n);
            float impulse = m * (w * w * (length - distance) + 2f * dampingRatio * w * stretchSpeed) * dt;
            if (ia > 0f) a.velocity = a.Constrain(a.velocity + n * (impulse * ia));
            if (ib > 0f) b.velocity = b.Constrain(b.velocity - n * (impulse * ib));
        }
    }
}
