// Stand-in for JigLibX's physics namespace (JigLibX.Physics), handing the physics to Jitter2.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Collision;

namespace JigLibX.Physics
{
    public class PhysicsSystem
    {
        public enum Solver { Normal }

        public static PhysicsSystem CurrentPhysicsSystem;
        public CollisionSystem CollisionSystem { get; set; }
        public bool EnableFreezing { get; set; }
        public Solver SolverType { get; set; }
        public int NumCollisionIterations { get; set; }
        public int NumContactIterations { get; set; }
        public int NumPenetrationRelaxtionTimesteps { get; set; }
        public Vector3 Gravity { get; set; }

        public void Integrate(float dt) { throw new NotImplementedException(); }
        public void RemoveBody(Body body) { throw new NotImplementedException(); }
        public void RemoveController(Controller controller) { throw new NotImplementedException(); }
    }

    public class Body
    {
        public CollisionSkin CollisionSkin;
        public Matrix BodyInertia;
        public float Mass;
        public bool Immovable;
        public bool ApplyGravity = true;
        public Vector3 Position { get { throw new NotImplementedException(); } }
        public Matrix Orientation { get { throw new NotImplementedException(); } }
        public Vector3 Velocity { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Vector3 AngularVelocity { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool IsActive { get { throw new NotImplementedException(); } }

        public void MoveTo(Vector3 position, Matrix orientation) { throw new NotImplementedException(); }
        public void EnableBody() { throw new NotImplementedException(); }
        public void SetActive() { throw new NotImplementedException(); }
        public void AddWorldForce(Vector3 force, Vector3 position) { throw new NotImplementedException(); }
        public void AddWorldTorque(Vector3 torque) { throw new NotImplementedException(); }
    }

    public abstract class Controller
    {
        public void EnableController() { throw new NotImplementedException(); }
        public abstract void UpdateController(float dt);
    }

    public class ConstraintWorldPoint
    {
        public ConstraintWorldPoint(Body body, Vector3 bodyPosition, Vector3 worldPosition) { throw new NotImplementedException(); }
        public void EnableConstraint() { throw new NotImplementedException(); }
    }
}
