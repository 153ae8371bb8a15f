// Stand-in for JigLibX's geometry namespaces (JigLibX.Geometry, JigLibX.Math, JigLibX.Utils): the primitives the game builds.
using System;
using Microsoft.Xna.Framework;
using JigLibX.Utils;

namespace JigLibX.Geometry
{
    public abstract class Primitive
    {
        public Matrix TransformMatrix { get { throw new NotImplementedException(); } }
    }

    public class Box : Primitive
    {
        public Box(Vector3 pos, Matrix orient, Vector3 sideLengths) { throw new NotImplementedException(); }
    }

    public class Sphere : Primitive
    {
        public Sphere(Vector3 pos, float radius) { throw new NotImplementedException(); }
    }

    public class Heightmap : Primitive
    {
        public Heightmap(Array2D heights, float x0, float z0, float dx, float dz) { throw new NotImplementedException(); }
    }

    public class Segment
    {
        public Vector3 Origin, Delta;
        public Segment(Vector3 origin, Vector3 delta) { Origin = origin; Delta = delta; }
    }

    public class PrimitiveProperties
    {
        public enum MassDistributionEnum { Solid }
        public enum MassTypeEnum { Density }
        public PrimitiveProperties(MassDistributionEnum massDistribution, MassTypeEnum massType, float massOrDensity) { throw new NotImplementedException(); }
    }
}

namespace JigLibX.Math
{
    public class Transform
    {
        public Vector3 Position;
        public Matrix Orientation;
        public Transform(Vector3 position, Matrix orientation) { Position = position; Orientation = orientation; }
    }
}

namespace JigLibX.Utils
{
    public class Array2D
    {
        public Array2D(int nx, int nz, float value) { throw new NotImplementedException(); }
    }
}
