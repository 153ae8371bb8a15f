// Stand-in for JigLibX's physics namespace (JigLibX.Physics): the members the game calls, handing the physics to Jitter2.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Jitter2;
using Jitter2.Collision;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.Dynamics.Constraints;
using Jitter2.LinearMath;
using JigLibX.Collision;

namespace JigLibX.Physics
{
    static class JitterMath
    {
        public static JVector ToJ(this Vector3 v) { return new JVector(v.X, v.Y, v.Z); }
        public static Vector3 ToXna(this JVector v) { return new Vector3(v.X, v.Y, v.Z); }
        public static JQuaternion ToJ(this Matrix orientation)
        {
            Quaternion q = Quaternion.CreateFromRotationMatrix(orientation);
            return new JQuaternion(q.X, q.Y, q.Z, q.W);
        }
        public static Matrix ToXna(this JQuaternion q) { return Matrix.CreateFromQuaternion(new Quaternion(q.X, q.Y, q.Z, q.W)); }
    }

    public class PhysicsSystem
    {
        public enum Solver { Normal }

        public static PhysicsSystem CurrentPhysicsSystem;
        internal World world = new World();
        internal List<Controller> controllers = new List<Controller>();
        // Length of the substep being run, for the controllers' forces.
        internal float stepTime;
        CollisionSystem collisionSystem;

        public CollisionSystem CollisionSystem { get { return collisionSystem; } set { collisionSystem = value; value.physicsSystem = this; } }
        public bool EnableFreezing { get { return world.AllowDeactivation; } set { world.AllowDeactivation = value; } }
        /// <summary>
        /// SolverType and the three iteration counts below are kept only and never reach Jitter2's
        /// world. In JigLibX they choose the solver and its iteration counts.
        /// </summary>
        public Solver SolverType { get; set; }
        public int NumCollisionIterations { get; set; }
        public int NumContactIterations { get; set; }
        public int NumPenetrationRelaxtionTimesteps { get; set; }
        public Vector3 Gravity { get { return world.Gravity.ToXna(); } set { world.Gravity = value.ToJ(); } }

        public PhysicsSystem()
        {
            CurrentPhysicsSystem = this;
            world.NarrowPhaseFilter = new ContactFilter();
        }

        // Fixed substeps of at most 1/60 s, the enabled controllers run before each.
        public void Integrate(float dt)
        {
            // JigLibX integrates dt as one step. Here n = ceil(dt * 60 - 0.001), so 1/60 s runs 1
            // substep and 0.05 s runs 3 substeps of about 0.0167 s each, with the controllers run
            // before every one.
            int n = (int)MathF.Ceiling(dt * 60 - 0.001f);
            stepTime = dt / n;
            for (int i = 0; i < n; i++)
            {
                foreach (Controller controller in controllers) controller.UpdateController(stepTime);
                world.Step(stepTime, false);
            }
        }

        public void RemoveBody(Body body)
        {
            if (body.rigidBody == null) return;
            world.Remove(body.rigidBody);
            body.rigidBody = null;
        }

        public void RemoveController(Controller controller) { controllers.Remove(controller); }

        // Hands each touching pair of skins to their collision callbacks, and gives their contact the
        // product of the two materials' elasticity and roughness.
        class ContactFilter : INarrowPhaseFilter
        {
            TriangleEdgeCollisionFilter meshFilter = new TriangleEdgeCollisionFilter();

            public bool Filter(RigidBodyShape shapeA, RigidBodyShape shapeB, ref JVector pointA, ref JVector pointB, ref JVector normal, ref float penetration)
            {
                CollisionSkin skin0 = (CollisionSkin)shapeA.RigidBody.Tag, skin1 = (CollisionSkin)shapeB.RigidBody.Tag;
                if (skin0.callbackFn != null && !skin0.callbackFn(skin0, skin1) || skin1.callbackFn != null && !skin1.callbackFn(skin1, skin0)) return false;
                if (!meshFilter.Filter(shapeA, shapeB, ref pointA, ref pointB, ref normal, ref penetration)) return false;
                Arbiter arbiter;
                shapeA.RigidBody.World.GetOrCreateArbiter(shapeA.ShapeId, shapeB.ShapeId, shapeA.RigidBody, shapeB.RigidBody, out arbiter);
                arbiter.Handle.Data.Restitution = skin0.material.Elasticity * skin1.material.Elasticity;
                // Only the dynamic roughness is used, so resting and sliding contacts get the same
                // friction. JigLibX also uses the static roughness for resting contacts.
                arbiter.Handle.Data.Friction = skin0.material.DynamicRoughness * skin1.material.DynamicRoughness;
                return true;
            }
        }
    }

    // Holds its state until EnableBody puts it into the current physics system as a Jitter2 body.
    public class Body
    {
        internal RigidBody rigidBody;
        internal List<ConstraintWorldPoint> constraints = new List<ConstraintWorldPoint>();
        PhysicsSystem system;
        Vector3 position, velocity, angularVelocity;
        Matrix orientation = Matrix.Identity;

        public CollisionSkin CollisionSkin;
        public Matrix BodyInertia = Matrix.Identity;
        public float Mass = 1;
        public bool Immovable;
        public bool ApplyGravity = true;

        public Vector3 Position { get { if (rigidBody != null) position = rigidBody.Position.ToXna(); return position; } }
        public Matrix Orientation { get { if (rigidBody != null) orientation = rigidBody.Orientation.ToXna(); return orientation; } }
        public Vector3 Velocity
        {
            get { return rigidBody != null ? rigidBody.Velocity.ToXna() : velocity; }
            set { velocity = value; if (rigidBody != null) rigidBody.Velocity = value.ToJ(); }
        }
        public Vector3 AngularVelocity
        {
            get { return rigidBody != null ? rigidBody.AngularVelocity.ToXna() : angularVelocity; }
            set { angularVelocity = value; if (rigidBody != null) rigidBody.AngularVelocity = value.ToJ(); }
        }
        public bool IsActive { get { return rigidBody != null && rigidBody.IsActive; } }

        public void MoveTo(Vector3 position, Matrix orientation)
        {
            this.position = position;
            this.orientation = orientation;
            if (rigidBody == null) return;
            rigidBody.Position = position.ToJ();
            rigidBody.Orientation = orientation.ToJ();
        }

        public void EnableBody()
        {
            system = PhysicsSystem.CurrentPhysicsSystem;
            rigidBody = CollisionSkin.CreateRigidBody(system.world);
            rigidBody.SetMassInertia(new JSymmetricMatrix(BodyInertia.M11, BodyInertia.M12, BodyInertia.M13, BodyInertia.M22, BodyInertia.M23, BodyInertia.M33), Mass);
            rigidBody.AffectedByGravity = ApplyGravity;
            MoveTo(position, orientation);
            Velocity = velocity;
            AngularVelocity = angularVelocity;
            if (Immovable) rigidBody.MotionType = MotionType.Static;
            foreach (ConstraintWorldPoint constraint in constraints) constraint.Create();
        }

        public void SetActive() { rigidBody.SetActivationState(true); }

        // Applied as an impulse over the running substep (Jitter2's own forces act a step late).
        public void AddWorldForce(Vector3 force, Vector3 position)
        {
            rigidBody.ApplyImpulse((force * system.stepTime).ToJ(), position.ToJ());
        }

        /// <summary>
        /// Changes AngularVelocity at once by the substep's angular impulse, taken into body axes
        /// and through the inverse of BodyInertia. JigLibX instead adds the torque to an
        /// accumulator that its next step integrates.
        /// </summary>
        public void AddWorldTorque(Vector3 torque)
        {
            Matrix o = Orientation;
            Vector3 local = Vector3.TransformNormal(torque * system.stepTime, Matrix.Transpose(o));
            AngularVelocity += Vector3.TransformNormal(Vector3.TransformNormal(local, Matrix.Invert(BodyInertia)), o);
        }
    }

    public abstract class Controller
    {
        public void EnableController() { PhysicsSystem.CurrentPhysicsSystem.controllers.Add(this); }
        public abstract void UpdateController(float dt);
    }

    // A ball socket holding the body at the world point, made when the body is enabled.
    public class ConstraintWorldPoint
    {
        Body body;
        Vector3 worldPosition;

        /// <summary>
        /// bodyPosition is ignored. The socket holds whichever point of the body lies at
        /// worldPosition when Create runs, whereas JigLibX joins that body-space point to the world
        /// point.
        /// </summary>
        public ConstraintWorldPoint(Body body, Vector3 bodyPosition, Vector3 worldPosition)
        {
            this.body = body;
            this.worldPosition = worldPosition;
        }

        public void EnableConstraint()
        {
            body.constraints.Add(this);
            if (body.rigidBody != null) Create();
        }

        internal void Create()
        {
            World world = body.rigidBody.World;
            world.CreateConstraint<BallSocket>(world.NullBody, body.rigidBody).Initialize(worldPosition.ToJ());
        }
    }
}
