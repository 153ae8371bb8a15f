// Stand-in for JigLibX's collision namespace (JigLibX.Collision): the members the game calls, handing the collisions to Jitter2.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Jitter2;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;

namespace JigLibX.Collision
{
    /// <summary>
    /// Every skin's CollisionSkin.callbackFn is asked for each touching pair found by Jitter2.
    /// Returning false drops that pair's contact for the step.
    /// </summary>
    public delegate bool CollisionCallbackFn(CollisionSkin skin0, CollisionSkin skin1);

    public struct MaterialProperties
    {
        public float Elasticity, StaticRoughness, DynamicRoughness;

        public MaterialProperties(float elasticity, float staticRoughness, float dynamicRoughness)
        {
            Elasticity = elasticity;
            StaticRoughness = staticRoughness;
            DynamicRoughness = dynamicRoughness;
        }
    }

    public class CollisionInfo
    {
        public Vector3 DirToBody0;
    }

    public class CollisionSkin
    {
        Body owner;
        List<Primitive> primitives = new List<Primitive>();
        internal MaterialProperties material;
        RigidBody rigidBody;

        public CollisionCallbackFn callbackFn;

        public CollisionSkin(Body owner) { this.owner = owner; }

        // The contacts of the last step; DirToBody0 points toward this skin's body.
        public List<CollisionInfo> Collisions
        {
            get
            {
                List<CollisionInfo> list = new List<CollisionInfo>();
                if (rigidBody == null || !rigidBody.IsValid) return list;
                foreach (Arbiter arbiter in rigidBody.Contacts)
                {
                    ref ContactData data = ref arbiter.Handle.Data;
                    if ((data.UsageMask & ContactData.MaskContactAll) == 0) continue;
                    JVector normal = (data.UsageMask & ContactData.MaskContact0) != 0 ? data.Contact0.Normal
                        : (data.UsageMask & ContactData.MaskContact1) != 0 ? data.Contact1.Normal
                        : (data.UsageMask & ContactData.MaskContact2) != 0 ? data.Contact2.Normal : data.Contact3.Normal;
                    // Jitter2's normal points toward Body2.
                    list.Add(new CollisionInfo { DirToBody0 = arbiter.Body2 == rigidBody ? normal.ToXna() : -normal.ToXna() });
                }
                return list;
            }
        }

        public void AddPrimitive(Primitive primitive, MaterialProperties material)
        {
            primitives.Add(primitive);
            // Each call replaces the skin's single material, so the last primitive's material
            // counts for all of them. JigLibX keeps a material for each primitive.
            this.material = material;
        }

        public Primitive GetPrimitiveLocal(int index) { return primitives[index]; }

        public void ApplyLocalTransform(Transform transform)
        {
            foreach (Primitive primitive in primitives)
            {
                primitive.position = Vector3.Transform(primitive.position, transform.Orientation) + transform.Position;
                primitive.orientation *= transform.Orientation;
            }
        }

        public void GetMassProperties(PrimitiveProperties properties, out float mass, out Vector3 centerOfMass, out Matrix inertiaTensor, out Matrix inertiaTensorCoM)
        {
            mass = 0;
            centerOfMass = Vector3.Zero;
            foreach (Primitive primitive in primitives)
            {
                float m = primitive.Volume * properties.density;
                mass += m;
                centerOfMass += m * primitive.Center;
            }
            centerOfMass /= mass;
            inertiaTensor = inertiaTensorCoM = new Matrix();
            foreach (Primitive primitive in primitives)
            {
                float m = primitive.Volume * properties.density;
                Matrix inertia = primitive.Inertia(m);
                inertiaTensor += inertia + Offset(m, primitive.Center);
                inertiaTensorCoM += inertia + Offset(m, primitive.Center - centerOfMass);
            }
            inertiaTensor.M44 = inertiaTensorCoM.M44 = 1;
        }

        // Parallel axis: m (|d|^2 E - d d^T).
        static Matrix Offset(float m, Vector3 d)
        {
            float s = d.LengthSquared();
            return new Matrix(s - d.X * d.X, -d.X * d.Y, -d.X * d.Z, 0, -d.Y * d.X, s - d.Y * d.Y, -d.Y * d.Z, 0, -d.Z * d.X, -d.Z * d.Y, s - d.Z * d.Z, 0, 0, 0, 0, 0) * m;
        }

        public bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            frac = float.MaxValue;
            pos = normal = Vector3.Zero;
            if (rigidBody == null) return false;
            foreach (RigidBodyShape shape in rigidBody.Shapes)
            {
                JVector n;
                float lambda;
                if (shape.RayCast(seg.Origin.ToJ(), seg.Delta.ToJ(), out n, out lambda) && lambda <= 1 && lambda < frac)
                {
                    frac = lambda;
                    normal = n.ToXna();
                }
            }
            if (frac == float.MaxValue) return false;
            pos = seg.Origin + frac * seg.Delta;
            return true;
        }

        // A Jitter2 body of this skin's primitives.
        internal RigidBody CreateRigidBody(World world)
        {
            rigidBody = world.CreateRigidBody();
            rigidBody.Tag = this;
            foreach (Primitive primitive in primitives)
                rigidBody.AddShapes(primitive.CreateShapes(), MassInertiaUpdateMode.Preserve);
            return rigidBody;
        }
    }

    public abstract class CollisionSystem
    {
        internal PhysicsSystem physicsSystem;

        /// <summary>
        /// Stored only, and nothing here reads it. In JigLibX it turns on swept tests for fast
        /// bodies.
        /// </summary>
        public bool UseSweepTests { get; set; }

        // A skin with no body becomes a static Jitter2 body.
        public void AddCollisionSkin(CollisionSkin skin)
        {
            skin.CreateRigidBody(physicsSystem.world).MotionType = MotionType.Static;
        }
    }

    /// <summary>
    /// Empty here, because Jitter2's world finds the contacts. JigLibX's CollisionSystemBrute tests
    /// every pair of skins itself.
    /// </summary>
    public class CollisionSystemBrute : CollisionSystem
    {
    }
}
