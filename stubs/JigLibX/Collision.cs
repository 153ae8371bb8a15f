// Stand-in for JigLibX's collision namespace (JigLibX.Collision), handing the collisions to Jitter2.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;

namespace JigLibX.Collision
{
    public delegate bool CollisionCallbackFn(CollisionSkin skin0, CollisionSkin skin1);

    public struct MaterialProperties
    {
        public float Elasticity, StaticRoughness, DynamicRoughness;
        public MaterialProperties(float elasticity, float staticRoughness, float dynamicRoughness)
        {
            Elasticity = elasticity; StaticRoughness = staticRoughness; DynamicRoughness = dynamicRoughness;
        }
    }

    public class CollisionInfo
    {
        public Vector3 DirToBody0;
    }

    public class CollisionSkin
    {
        public CollisionCallbackFn callbackFn;
        public List<CollisionInfo> Collisions = new List<CollisionInfo>();

        public CollisionSkin(Body owner) { throw new NotImplementedException(); }
        public void AddPrimitive(Primitive primitive, MaterialProperties material) { throw new NotImplementedException(); }
        public Primitive GetPrimitiveLocal(int index) { throw new NotImplementedException(); }
        public void ApplyLocalTransform(Transform transform) { throw new NotImplementedException(); }
        public void GetMassProperties(PrimitiveProperties properties, out float mass, out Vector3 centerOfMass, out Matrix inertiaTensor, out Matrix inertiaTensorCoM) { throw new NotImplementedException(); }
        public bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg) { throw new NotImplementedException(); }
    }

    public abstract class CollisionSystem
    {
        public bool UseSweepTests { get; set; }
        public void AddCollisionSkin(CollisionSkin skin) { throw new NotImplementedException(); }
    }

    public class CollisionSystemBrute : CollisionSystem
    {
    }
}
