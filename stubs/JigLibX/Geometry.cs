// Stand-in for JigLibX's geometry namespaces (JigLibX.Geometry, JigLibX.Math, JigLibX.Utils): the primitives the game builds, as Jitter2 shapes.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Jitter2.Collision.Shapes;
using Jitter2.LinearMath;
using JigLibX.Physics;
using JigLibX.Utils;

namespace JigLibX.Geometry
{
    // Placed in its skin (body space) by position and orientation.
    public abstract class Primitive
    {
        internal Vector3 position;
        internal Matrix orientation = Matrix.Identity;

        public Matrix TransformMatrix { get { return orientation * Matrix.CreateTranslation(position); } }

        internal virtual float Volume { get { return 0; } }
        internal virtual Vector3 Center { get { return position; } }
        // Inertia about the primitive's centre, in skin axes.
        internal virtual Matrix Inertia(float mass) { return new Matrix(); }
        internal abstract IEnumerable<RigidBodyShape> CreateShapes();
    }

    // position is the box's minimum corner.
    public class Box : Primitive
    {
        Vector3 sides;

        public Box(Vector3 pos, Matrix orient, Vector3 sideLengths)
        {
            position = pos;
            orientation = orient;
            sides = sideLengths;
        }

        internal override float Volume { get { return sides.X * sides.Y * sides.Z; } }
        internal override Vector3 Center { get { return position + Vector3.TransformNormal(sides / 2, orientation); } }

        internal override Matrix Inertia(float mass)
        {
            Vector3 s = sides * sides * (mass / 12);
            Matrix local = new Matrix(s.Y + s.Z, 0, 0, 0, 0, s.X + s.Z, 0, 0, 0, 0, s.X + s.Y, 0, 0, 0, 0, 0);
            return Matrix.Transpose(orientation) * local * orientation;
        }

        internal override IEnumerable<RigidBodyShape> CreateShapes()
        {
            yield return new TransformedShape(new BoxShape(sides.ToJ()), Center.ToJ(), JMatrix.CreateFromQuaternion(orientation.ToJ()));
        }
    }

    public class Sphere : Primitive
    {
        float radius;

        public Sphere(Vector3 pos, float radius)
        {
            position = pos;
            this.radius = radius;
        }

        internal override float Volume { get { return 4 / 3f * Microsoft.Xna.Framework.MathHelper.Pi * radius * radius * radius; } }

        internal override Matrix Inertia(float mass)
        {
            Matrix m = Matrix.CreateScale(0.4f * mass * radius * radius);
            m.M44 = 0;
            return m;
        }

        internal override IEnumerable<RigidBodyShape> CreateShapes()
        {
            yield return new TransformedShape(new SphereShape(radius), position.ToJ());
        }
    }

    // Jitter2 has no heightmap: a triangle mesh, normals up, centred on (x0, z0) with grid spacing dx, dz.
    public class Heightmap : Primitive
    {
        TriangleMesh mesh;

        public Heightmap(Array2D heights, float x0, float z0, float dx, float dz)
        {
            int nx = heights.values.GetLength(0), nz = heights.values.GetLength(1);
            List<JTriangle> triangles = new List<JTriangle>();
            for (int i = 0; i < nx - 1; i++)
                for (int j = 0; j < nz - 1; j++)
                {
                    JVector a = Vertex(heights, x0, z0, dx, dz, i, j), b = Vertex(heights, x0, z0, dx, dz, i, j + 1);
                    JVector c = Vertex(heights, x0, z0, dx, dz, i + 1, j), d = Vertex(heights, x0, z0, dx, dz, i + 1, j + 1);
                    triangles.Add(new JTriangle(a, b, c));
                    triangles.Add(new JTriangle(c, b, d));
                }
            mesh = new TriangleMesh(triangles);
        }

        static JVector Vertex(Array2D heights, float x0, float z0, float dx, float dz, int i, int j)
        {
            return new JVector(x0 + (i - (heights.values.GetLength(0) - 1) / 2f) * dx, heights.values[i, j], z0 + (j - (heights.values.GetLength(1) - 1) / 2f) * dz);
        }

        internal override IEnumerable<RigidBodyShape> CreateShapes() { return TriangleShape.CreateAllShapes(mesh); }
    }

    public class Segment
    {
        public Vector3 Origin, Delta;

        public Segment(Vector3 origin, Vector3 delta)
        {
            Origin = origin;
            Delta = delta;
        }
    }

    // The game only asks for a solid of the given density.
    public class PrimitiveProperties
    {
        /// <summary>
        /// Only Solid and Density exist here. JigLibX also offers a shell distribution and a
        /// total-mass type, so the number passed here is always taken as a density.
        /// </summary>
        public enum MassDistributionEnum { Solid }
        public enum MassTypeEnum { Density }

        internal float density;

        public PrimitiveProperties(MassDistributionEnum massDistribution, MassTypeEnum massType, float massOrDensity) { density = massOrDensity; }
    }
}

namespace JigLibX.Math
{
    public class Transform
    {
        public Vector3 Position;
        public Matrix Orientation;

        public Transform(Vector3 position, Matrix orientation)
        {
            Position = position;
            Orientation = orientation;
        }
    }
}

namespace JigLibX.Utils
{
    public class Array2D
    {
        internal float[,] values;

        public Array2D(int nx, int nz, float value)
        {
            values = new float[nx, nz];
            for (int i = 0; i < nx; i++)
                for (int j = 0; j < nz; j++)
                    values[i, j] = value;
        }
    }
}
