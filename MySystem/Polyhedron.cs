/*
 * Holds a polygon mesh as an array of local vertices and a list of faces, each face an ordered
 * list of vertex indices, and builds, measures, transforms, tests and slices such meshes. ToWorld
 * fills world_vertex_list and world_normal_list from a matrix, and the containment, separation,
 * segment and adjacent-distance queries read only those world arrays, so ToWorld must run before
 * them. Cut slices a mesh with the Z = 0 plane of a matrix-transformed frame and retries with a
 * nudged plane until the slice succeeds. Intersection chains one Cut per face of another mesh and
 * then merges near-coincident vertices, and most named factories are built either from static
 * vertex and face tables or from such intersections. Two static job slots run a cut through a
 * SignalThread and hand the result back through static fields.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Utils;
using JigLibX.Collision;
using Utility;

namespace MySystem
{
    /// <summary>
    /// Every entry of polygon_list indexes into vertex_list, normal_list holds one normal per face
    /// in the same order, and the two world arrays are sized at construction to match the local
    /// arrays.
    /// </summary>
    public class Polyhedron
    {
        private const float R2 = 1.4142135f;
        private const float R3 = 1.7320508f;
        private const float R5 = 2.236068f;
        private const float T0 = 1.618034f;
        private const float RT = 1.902113f;
        private const float O = 0.52573115f;
        private const float T = 0.85065085f;
        private const float X = T0;
        private const float DZ = -1.309017f;
        private const float S36 = 0.58778524f;
        private const float S72 = 0.95105654f;
        private const float C36 = 0.809017f;
        private const float C72 = 0.309017f;
        private const float DS = 0.607062f;

        /// <summary>
        /// Local coordinates; Move, Scale, Cut and the centroid and inertia sums all work on these,
        /// never on the world copy.
        /// </summary>
        public Vector3[] vertex_list;
        /// <summary>
        /// Written only by ToWorld and MoveWorld; until one of them runs it holds zero vectors.
        /// </summary>
        public Vector3[] world_vertex_list;
        /// <summary>
        /// Corner order decides each face's normal through CalcNormalList, and IsInner treats the
        /// positive side of a face as outside, so the winding is expected to make normals point
        /// away from the solid.
        /// </summary>
        public List<List<int>> polygon_list;
        /// <summary>
        /// Unit face normals in local coordinates, recomputed by the constructor, Reverse and the
        /// three-argument Scale but left as they are by Move and the uniform Scale.
        /// </summary>
        public Vector3[] normal_list;
        public Vector3[] world_normal_list;
        /// <summary>
        /// Among the methods here, only the two worker jobs assign this field and
        /// bounding_sphere_radius; for other instances they keep their default of zero.
        /// </summary>
        public Vector3 center_of_gravity;
        public float bounding_sphere_radius;

        public void Dump()
        {
            for( int k = 0; k < vertex_list.Length; k++ )
            {
            }
            string s = "";
            for( int k = 0; k < polygon_list.Count; k++ )
            {
                s += k.ToString() + " : ";
                List<int> l = polygon_list[k];
                foreach( int i in l )
                {
                    s += i.ToString() + " ";
                }

            }
        }

        /// <summary>
        /// An undirected pair of vertex indices, so (3,7) matches (7,3); two faces sharing an edge
        /// walk it in opposite directions, and both isSame overloads accept either order.
        /// </summary>
        public struct Edge
        {
            public int ix0, ix1;
            public Edge(int ix0, int ix1)
            {
                this.ix0 = ix0;
                this.ix1 = ix1;
            }
            public bool isSame(Edge e)
            {
                return (ix0 == e.ix0 && ix1 == e.ix1) || (ix0 == e.ix1 && ix1 == e.ix0);
            }
            public bool isSame(int ix0, int ix1)
            {
                return (this.ix0 == ix0 && this.ix1 == ix1) || (this.ix0 == ix1 && this.ix1 == ix0);
            }
        }

        /// <summary>
        /// An edge of the mesh being cut whose ends lie on opposite sides of the plane, given by
        /// original vertex indices, together with new_vx, the index of the crossing vertex in the
        /// cut result; isEqual ignores direction.
        /// </summary>
        private struct CrossEdge
        {
            public int vx0;
            public int vx1;
            public int new_vx;
            public static bool isEqual(CrossEdge e0, CrossEdge e1)
            {
                return (e0.vx0 == e1.vx0 && e0.vx1 == e1.vx1) || (e0.vx0 == e1.vx1 && e0.vx1 == e1.vx0);
            }
        }

        /// <summary>
        /// One face crossing the plane: e0 is the edge where its corner walk enters the kept side
        /// (Z below 0 to Z at least 0), e1 the edge where it leaves, and use marks the face as
        /// already placed while the cap face is chained.
        /// </summary>
        private class CrossPolygon
        {
            public CrossEdge e0;
            public CrossEdge e1;
            public bool use;
        }

        // 指定したエッジを持つポリゴンを探す
        public int GetPolygonAtEdge(int px, Edge edge)
        {
            // Walks each face's edges with wraparound, pairing the last corner with the first,
            // skips face px itself, and returns the first face holding the edge in either
            // direction; -1 when no other face has it.
            for (int i = 0; i < polygon_list.Count; i++)
            {
                if (i != px)
                {
                    List<int> poly = polygon_list[i];
                    for (int j = 0; j < poly.Count; j++)
                    {
                        int next = j == poly.Count - 1 ? 0 : j + 1;
                        if (edge.isSame(poly[j], poly[next]))
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Copies the vertices into a new array and rebuilds every index list, so the static tables
        /// and shared lists the factories pass in are never altered by later Move, Scale or Reverse
        /// on the instance.
        /// </summary>
        public Polyhedron(List<Vector3> vl, List<List<int>> pl)
        {
            vertex_list = vl.ToArray();
            polygon_list = new List<List<int>>(pl.Count);
            foreach (List<int> _l in pl)
            {
                List<int> l = new List<int>(_l.Count);
                foreach (int i in _l)
                {
                    l.Add(i);
                }
                polygon_list.Add(l);
            }
            CalcNormalList();
            world_vertex_list = new Vector3[vertex_list.Length];
            world_normal_list = new Vector3[normal_list.Length];
        }

        /// <summary>
        /// Assigns the same vertex_list, polygon_list and normal_list arrays as src, so Move, Scale
        /// or Reverse on either instance changes both; only the world arrays are new, which lets
        /// several instances of one shape sit under different matrices.
        /// </summary>
        public Polyhedron( Polyhedron src )
        {
            vertex_list = src.vertex_list;
            polygon_list = src.polygon_list;
            normal_list = src.normal_list;
            world_vertex_list = new Vector3[vertex_list.Length];
            world_normal_list = new Vector3[normal_list.Length];
        }

        private void CalcNormalList()
        {
            // Each face is fanned from corner 0 with n = (p[j+1] - p[0]) x (p[j] - p[0]); for the
            // tetrahedron's face {0,1,2} this gives about (1.09, 0.77, 1.89) before normalising,
            // pointing away from the origin.
            normal_list = new Vector3[polygon_list.Count];
            for (int i = 0; i < polygon_list.Count; i++)
            {
                List<int> pl = polygon_list[i];
                Vector3 n = Vector3.Zero;
                // Collinear corners give a zero cross product that normalises to zero or NaN, and
                // both fail the 0.5 test, so the next fan triangle is tried; if every one fails,
                // the last value is stored.
                for (int j = 1; j < pl.Count - 1; j++)
                {
                    Vector3 v0 = vertex_list[pl[j]] - vertex_list[pl[0]];
                    Vector3 v1 = vertex_list[pl[j + 1]] - vertex_list[pl[0]];
                    Vector3.Cross(ref v1, ref v0, out n);
                    n.Normalize();
                    if (n.LengthSquared() > 0.5f) break;
                }
                normal_list[i] = n;
            }
        }


        // 三角形の総数
        public int GetTriangleCount()
        {
            // A face with k corners fans into k - 2 triangles, so a cube's six quads give 12.
            int count = 0;
            foreach (List<int> l in polygon_list)
            {
                count += l.Count - 2;
            }
            return count;
        }

        // 球体コリジョン作成用
        public float GetBoundingSphereRadius()
        {
            // Measures from the local origin, not the centroid, so callers centre the shape first,
            // as WorkerJobCut does; an empty vertex array gives 0.
            float max = 0;
            for (int i = 0; i < vertex_list.Length; i++)
            {
                float dist = vertex_list[i].Length();
                if (dist > max) max = dist;
            }
            return max;
        }


        // 重心を原点へ移動する
        public void MoveToCenterOfGravity()
        {
            // Only vertices move; normals stay valid under a translation, but the world arrays
            // keep old values until the next ToWorld.
            Move(-GetCenterOfGravity());
        }

        // 平行移動 t ; ベクトル
        public Polyhedron Move(Vector3 t)
        {
            return Move(t.X, t.Y, t.Z);
        }
        public Polyhedron Move(float tx, float ty, float tz)
        {
            // Shifts local vertices in place and returns this so calls chain; shapes made by the
            // copy constructor share this array and move too.
            for (int i = 0; i < vertex_list.Length; i++)
            {
                vertex_list[i].X += tx;
                vertex_list[i].Y += ty;
                vertex_list[i].Z += tz;
            }
            return this;
        }

        // 拡大縮小 s ; スケール
        public Polyhedron Scale(float s)
        {
            // Normals are not recomputed because a positive uniform factor keeps every face
            // direction; a negative s mirrors the vertices through the origin while normal_list
            // keeps its old values.
            for (int i = 0; i < vertex_list.Length; i++)
            {
                vertex_list[i].X *= s;
                vertex_list[i].Y *= s;
                vertex_list[i].Z *= s;
            }
            return this;
        }

        // 拡大縮小 s ; ベクトルによるスケール
        public Polyhedron Scale(Vector3 s)
        {
            return Scale(s.X, s.Y, s.Z);
        }

        // 拡大縮小 s ; ベクトルによるスケール
        public Polyhedron Scale(float sx, float sy, float sz)
        {
            // With a pure scale matrix TransformNormal just multiplies each component, and normals
            // are recomputed because unequal factors tilt faces; CreateMonolith uses this.
            Matrix m = Matrix.CreateScale(sx, sy, sz);
            for (int i = 0; i < vertex_list.Length; i++)
            {
                Vector3.TransformNormal(ref vertex_list[i], ref m, out vertex_list[i]);
            }
            CalcNormalList();
            return this;
        }

        // すべてのポリゴンの面の向きを反転させる
        public Polyhedron Reverse()
        {
            // Reversing each corner list flips every recomputed normal and also the sign of
            // GetVolume.
            foreach (List<int> l in polygon_list)
            {
                l.Reverse();
            }
            CalcNormalList();
            return this;
        }


        // ポリゴンの体積
        public float GetVolume()
        {
            // Each fan triangle (v0, v[i-1], v[i]) forms a tetrahedron with the origin whose
            // triple product is six times its signed volume; parts outside the origin's side
            // cancel, so the sum is the enclosed volume, positive when normals point outward.
            float v = 0;
            foreach (List<int> l in polygon_list)
            {
                for (int i = 2; i < l.Count; i++)
                {
                    v += Vector3.Dot(Vector3.Cross(vertex_list[l[i]], vertex_list[l[i - 1]]), vertex_list[l[0]]);
                }
            }
            return v / 6.0f;
        }

        // ポリゴンの重心
        public Vector3 GetCenterOfGravity()
        {
            // An empty mesh returns zero; a mesh whose tetrahedra sum to zero mass, such as a flat
            // one, divides by zero below and yields non-finite values.
            if (polygon_list.Count == 0) return Vector3.Zero;

            // Each fan tetrahedron has the origin as fourth corner, so its centroid is (v0 + vi +
            // vj) / 4; weighting by m, which is six times its volume, and dividing by 4 times the
            // total m gives the volume-weighted centroid, the factor six cancelling.
            float mass = 0;
            Vector3 d = Vector3.Zero;
            foreach (List<int> l in polygon_list)
            {
                for (int i = 2; i < l.Count; i++)
                {
                    int j = i - 1;
                    float m =
                        Vector3.Dot(Vector3.Cross(vertex_list[l[i]], vertex_list[l[j]]), vertex_list[l[0]]);
                    mass += m;
                    Vector3 g =
                        vertex_list[l[0]] + vertex_list[l[i]] + vertex_list[l[j]];
                    d += m * g;
                }
            }
            d *= 1.0f / (mass * 4.0f);
            return d;
        }

        // 慣性モーメント
        public Vector3 GetMomentI()
        {
            return GetMomentI(Vector3.Zero);
        }

        public Vector3 GetMomentI(Vector3 g)
        {
            // Treats each fan tetrahedron as a unit-density point mass at its centroid, shifted by
            // g, and adds m times (y²+z², x²+z², x²+y²); only the diagonal is produced and the
            // spread of mass inside each tetrahedron is ignored, unlike GetTensorOfInertia.
            Vector3 i = Vector3.Zero;
            foreach (List<int> l in polygon_list)
            {
                for (int k = 2; k < l.Count; k++)
                {
                    int j = k - 1;
                    float m =
                        Vector3.Dot(Vector3.Cross(vertex_list[l[k]], vertex_list[l[j]]), vertex_list[l[0]]) /
                        6.0f;

                    Vector3 x =
                        (vertex_list[l[0]] + vertex_list[l[k]] + vertex_list[l[j]]) * 0.25f;
                    x -= g;
                    i +=
                        m *
                        new Vector3(x.Y * x.Y + x.Z * x.Z,
                            x.X * x.X + x.Z * x.Z,
                            x.X * x.X + x.Y * x.Y);
                }
            }
            return i;
        }

        // 慣性テンソル
        public Matrix GetTensorOfInertia()
        {
            // Exact unit-density inertia tensor about the local origin, summed over fan tetrahedra
            // that use the origin as fourth corner; starting from identity with a zero diagonal
            // leaves the off-diagonal terms at 0 and M44 at 1.
            Matrix m = Matrix.Identity;
            m.M11 = m.M22 = m.M33 = 0;
            foreach (List<int> l in polygon_list)
            {
                for (int i = 2; i < l.Count; i++)
                {
                    Vector3 v0 = vertex_list[l[0]];
                    Vector3 v1 = vertex_list[l[i - 1]];
                    Vector3 v2 = vertex_list[l[i]];
                    // a is six times the tetrahedron's signed volume, so d below equals volume /
                    // 10.
                    float a = Vector3.Dot(Vector3.Cross(v2, v1), v0);
                    float sx = v0.X + v1.X + v2.X;
                    float sy = v0.Y + v1.Y + v2.Y;
                    float sz = v0.Z + v1.Z + v2.Z;
                    // sx² - xx expands to the sum of x² over the three corners plus the sum of
                    // their pairwise products, which times volume / 10 is the integral of x² over
                    // a tetrahedron with one corner at the origin.
                    float xx = v0.X * v1.X + v1.X * v2.X + v2.X * v0.X;
                    float yy = v0.Y * v1.Y + v1.Y * v2.Y + v2.Y * v0.Y;
                    float zz = v0.Z * v1.Z + v1.Z * v2.Z + v2.Z * v0.Z;
                    float xy = v0.X * v0.Y + v1.X * v1.Y + v2.X * v2.Y;
                    float yz = v0.Y * v0.Z + v1.Y * v1.Z + v2.Y * v2.Z;
                    float zx = v0.Z * v0.X + v1.Z * v1.X + v2.Z * v2.X;
                    Matrix t = Matrix.Identity;
                    float d = a / 6.0f / 10.0f;
                    t.M11 = (sy * sy - yy + sz * sz - zz) * d;
                    t.M22 = (sz * sz - zz + sx * sx - xx) * d;
                    t.M33 = (sx * sx - xx + sy * sy - yy) * d;
                    // sy·sz + yz equals twice the sum of y·z per corner plus the cross-corner
                    // products, and times volume / 20 (0.5·d) it is the integral of y·z; the sign
                    // is negated because the tensor stores negative products of inertia.
                    t.M23 = t.M32 = -(sy * sz + yz) * 0.5f * d;
                    t.M13 = t.M31 = -(sz * sx + zx) * 0.5f * d;
                    t.M12 = t.M21 = -(sx * sy + xy) * 0.5f * d;
                    m += t;
                }
            }
            // Each t starts as identity, so every addition adds 1 to M44; after N triangles it is
            // N + 1 and is set back to 1 here.
            m.M44 = 1.0f;
            return m;
        }

        // 点 v がポリゴン p の表側にあるか
        public bool IsFrontFace(int[] p, Vector3 v)
        {
            // Uses the first three entries of p as world vertex indices; the normal (p2 - p0) x
            // (p1 - p0) has the same orientation as CalcNormalList's, is not normalised because
            // only the sign matters, and a point exactly on the plane counts as not in front.
            Vector3 v0 = world_vertex_list[p[0]];
            Vector3 v1 = world_vertex_list[p[1]] - v0;
            Vector3 v2 = world_vertex_list[p[2]] - v0;
            Vector3 n = Vector3.Cross(v2, v1);
            return Vector3.Dot(n, v - v0) > 0.0f;
        }
        // 点 v が自分の中にあるか
        public bool IsInner(Vector3 v)
        {
            // A point is inside when it is on the non-positive side of every face plane in world
            // coordinates, so points on a face count as inside; this describes the solid only when
            // it is convex, and ToWorld must have run.
            for (int i = 0; i < polygon_list.Count; i++)
            {
                List<int> l = polygon_list[i];
                Vector3 v0 = v - world_vertex_list[l[0]];
                if ((
                    world_normal_list[i].X * v0.X +
                    world_normal_list[i].Y * v0.Y +
                    world_normal_list[i].Z * v0.Z) > 0)
                {
                    return false;
                }
            }
            return true;
        }

        // hi と hj の二つの多面体が完全に分離している
        // コリジョンの検出（軸方向分離）
        public static bool IsOuter(Polyhedron hi, Polyhedron hj)
        {
            // For each face of hi, searches hj for a vertex on the negative side; a face with none
            // is a separating plane and returns true, vertices lying on the plane counting as
            // separated. Only hi's faces are tried, so a pair separable only by one of hj's faces
            // returns false unless the arguments are swapped.
            for (int i = 0; i < hi.polygon_list.Count; i++)
            {
                List<int> l = hi.polygon_list[i];
                int j;
                for (j = 0; j < hj.vertex_list.Length; j++)
                {
                    Vector3 v0 =
                        hj.world_vertex_list[j] - hi.world_vertex_list[l[0]];
                    if ((
                        hi.world_normal_list[i].X * v0.X +
                        hi.world_normal_list[i].Y * v0.Y +
                        hi.world_normal_list[i].Z * v0.Z) < 0)
                    {
                        break;
                    }
                }
                // The inner loop reached its end without a break, meaning no vertex of hj lay
                // behind this face.
                if (j == hj.vertex_list.Length)
                {
                    return true;
                }
            }
            return false;
        }


        public void ToWorld(Matrix m)
        {
            // Transform applies the whole matrix including translation, while TransformNormal uses
            // only its rotation and scale part; the world normals are not renormalised, so under
            // scaling their length changes, which the sign tests and the ratio t in the segment
            // test tolerate.
            for (int i = 0; i < vertex_list.Length; i++)
            {
                Vector3.Transform(ref vertex_list[i], ref m, out world_vertex_list[i]);
            }
            for (int i = 0; i < normal_list.Length; i++)
            {
                Vector3.TransformNormal(ref normal_list[i], ref m, out world_normal_list[i]);
            }
        }

        public void MoveWorld(Vector3 t)
        {
            // Shifts only world vertices; world normals stay valid because a translation does not
            // turn faces, and local vertices are untouched.
            for (int i = 0; i < vertex_list.Length; i++)
            {
                world_vertex_list[i] += t;
            }
        }

        // ポリゴン線分交差判定
        public bool CollisionPolygonAndLinesegment(int px, ref Vector3 v0, ref Vector3 v1, out Vector3 xp)
        {
            // This overload takes the normal stored by ToWorld, so it matches the world vertices
            // the private overload tests against.
            List<int> l = polygon_list[px];
            Vector3 n = world_normal_list[px];
            return CollisionPolygonAndLinesegment(l, ref n, ref v0, ref v1, out xp);
        }
        public bool CollisionPolygonAndLinesegment(List<int> p, ref Vector3 v0, ref Vector3 v1, out Vector3 xp)
        {
            // 法線計算
            Vector3 n = Vector3.Zero;
            // Normal comes from local vertex_list with the same fan rule as CalcNormalList, while
            // the plane and edge tests that follow use world_vertex_list for the same corner
            // indices.
            for (int i = 1; i < p.Count - 1; i++)
            {
                Vector3 v00 = vertex_list[p[i]] - vertex_list[p[0]];
                Vector3 v01 = vertex_list[p[i + 1]] - vertex_list[p[0]];
                Vector3.Cross(ref v01, ref v00, out n);
                n.Normalize();
                if (n.LengthSquared() > 0.5f) break;
            }
            return CollisionPolygonAndLinesegment(p, ref n, ref v0, ref v1, out xp);
        }

        // ポリゴン線分交差判定
        private bool CollisionPolygonAndLinesegment(List<int> p, ref Vector3 n, ref Vector3 v0, ref Vector3 v1, out Vector3 xp)
        {
            // d makes the plane n·x + d = 0 pass through the face's first world corner.
            xp = Vector3.Zero;

            // 法線・配置による、簡易な平面計算
            float d = -(
                n.X * world_vertex_list[p[0]].X +
                n.Y * world_vertex_list[p[0]].Y +
                n.Z * world_vertex_list[p[0]].Z);

            // ベクトルと法線の内積を計算しておく
            Vector3 v0v1 = v1 - v0;
            // The value stored is n·(v0 - v1); zero, compared exactly, means the segment runs
            // parallel to the plane and cannot cross it.
            float n_dot_v0v1 = -(
                n.X * v0v1.X +
                n.Y * v0v1.Y +
                n.Z * v0v1.Z);

            // やはりベクトルが平面に平行な場合は false
            if (n_dot_v0v1 == 0.0)
            {
                return false;
            }
            // 法線の方向とベクトル v1 の内積を計算し交差判定に用いる
            float n_dot_v1 = d + (
                n.X * v0.X +
                n.Y * v0.Y +
                n.Z * v0.Z);

            // 比例計算開始
            float t = n_dot_v1 / n_dot_v0v1;
            // t = (n·v0 + d) / n·(v0 - v1) is the fraction along the segment where it meets the
            // plane. With n = (0,0,1), a face through the origin, v0 = (0,0,2) and v1 = (0,0,-2):
            // numerator 2, denominator 4, t = 0.5 and xp = (0,0,0); a t outside [0,1] means the
            // plane is met beyond an end.
            if (t < 0.0f || t > 1.0f) return false;

            // ポリゴン平面・線分 交点
            xp = v0 + v0v1 * t;

            // ポリゴンの頂点取得
            for (int i = 0; i < p.Count; i++)
            {
                // The cross order in CalcNormalList means corners run clockwise seen from the
                // normal's side, so n x edge points away from the face, and for xp inside each dot
                // with (corner - xp) is at least zero; points on an edge count as inside, and the
                // test assumes a convex face.
                int j = (i == p.Count - 1) ? 0 : i + 1;
                Vector3 v0xp = world_vertex_list[p[i]] - xp;
                Vector3 v01 = world_vertex_list[p[j]] - world_vertex_list[p[i]];
                Vector3 n0;
                Vector3.Cross(ref n, ref v01, out n0);

                // 外積の計算の結果、ベクトルが面の外にある (頂点に対して明らかに外積結果が逆)
                if ((
                    n0.X * v0xp.X +
                    n0.Y * v0xp.Y +
                    n0.Z * v0xp.Z) < 0.0f)
                {
                    return false;
                }
            }
            return true;
        }

        public float GetAdjDist(Vector3 v0, Vector3 v1, Vector3 adj, out Vector3 cp)
        {
            // Looks through every face edge for the farthest point the mesh reaches along adj from
            // the segment v0-v1, returning that distance in units of adj's length and the point in
            // cp; with no qualifying edge it returns 0 with cp zero, and each edge is seen twice,
            // once per face.
            cp = Vector3.Zero;
            float max = 0;

            // adjv0v1 is the normal of the plane through v0 that contains both the segment and
            // adj, and only edges meeting that plane are used.
            Vector3 v0v1 = v1 - v0;
            Vector3 adjv0v1;
            Vector3.Cross(ref adj, ref v0v1, out adjv0v1);
            for (int i = 0; i < polygon_list.Count; i++)
            {
                List<int> p = polygon_list[i];
                for (int j = 0; j < p.Count; j++)
                {
                    int k = j == p.Count - 1 ? 0 : j + 1;

                    Vector3 p0 = world_vertex_list[p[j]];
                    Vector3 p1 = world_vertex_list[p[k]];
                    float v0l = Vector3.Dot(p0 - v0, adjv0v1);
                    float v1l = Vector3.Dot(p1 - v0, adjv0v1);
                    // Ends on opposite sides or on the plane give a product of at most zero; the
                    // crossing is found by lerping p0 to p1 at v0l / (v0l - v1l).
                    if (!(v0l * v1l > 0))
                    {
                        Vector3 v0v1n =
                            Vector3.Normalize(Vector3.Cross(v0v1, adjv0v1));
                        float a = Vector3.Dot(v0v1n, adj);
                        if (a == 0) continue;
                        Vector3 v0v = Vector3.Lerp(p0, p1, v0l / (v0l - v1l));
                        Vector3 xpv = v0v - v0;
                        // v0v1n lies in the plane at right angles to the segment, so b is how far
                        // the crossing sits from the segment's line measured along adj, and c is
                        // where its foot on that line falls. Example: v0 = (0,0,0), v1 = (2,0,0),
                        // adj = (0,1,0) give plane z = 0 and v0v1n = (0,1,0); a crossing at
                        // (1,3,0) gives b = 3 and c = 1, inside [0,2], so max becomes 3.
                        float b = Vector3.Dot(v0v1n, xpv) / a;
                        if (b < max) continue;
                        // A foot outside 0 to the segment length means the point is beside the
                        // segment, not over it, and is skipped.
                        float c = Vector3.Dot(xpv - adj * b, v0v1) / v0v1.Length();
                        if (!(c >= 0 && c <= v0v1.Length())) continue;

                        max = b;
                        cp = v0v;
                    }
                }
            }
            return max;
        }

        public static bool CollisionLine(Polyhedron p0, ref Matrix m0, ref Vector3 v0, ref Vector3 v1, out Vector3 ov)
        {
            // Calls ToWorld with m0 first, so p0's world arrays are overwritten; the result is the
            // first face in list order that the segment crosses, not the nearest, and ov is that
            // crossing point.
            ov = Vector3.Zero;

            p0.ToWorld(m0);
            for (int i = 0; i < p0.polygon_list.Count; i++)
            {
                if (p0.CollisionPolygonAndLinesegment(i, ref v0, ref v1, out ov)) return true;
            }

            return false;
        }

        public bool CollisionLine(ref Vector3 v0, ref Vector3 v1, out Vector3 ov, out Vector3 on)
        {
            // Uses the world arrays as the last ToWorld left them and also reports the hit face's
            // world normal in on; on a miss both outputs stay zero.
            ov = Vector3.Zero;
            on = Vector3.Zero;
            for (int i = 0; i < polygon_list.Count; i++)
            {
                if (CollisionPolygonAndLinesegment(i, ref v0, ref v1, out ov))
                {
                    on = world_normal_list[i];
                    return true;
                }
            }

            return false;
        }


        // 多面体を切る
        private static SignalThread thread;
        /// <summary>
        /// One job slot: KickCut writes the inputs, WorkerJobCut reads them and writes
        /// output_polyhedron and finish_count, and JoinCut reads the output; a second Kick before
        /// the join overwrites the inputs of the first.
        /// </summary>
        private static Polyhedron input_polyhedron;
        private static Matrix input_matrix;
        private static Polyhedron output_polyhedron;
        private static int finish_count;

        public static void InitializeCutThread()
        {
            // Must run before KickCut or KickCut2, because both thread fields stay null until
            // here; it creates both slots' threads.
            thread = new SignalThread(
                WorkerJobCut, /* 割り込み動作する */ false, /* スタックサイズ(KB) */ 4);
            thread2 = new SignalThread(
                WorkerJobCut2, /* 割り込み動作する */ false, /* スタックサイズ(KB) */ 3);
        }

        private static void WorkerJobCut()
        {
            // Cut calls ToWorld on the input, so its world arrays are rewritten on the worker
            // thread while the job runs. The radius is taken after the move and so is measured
            // from the centre of gravity, and the counter is raised last so IsBusyCut reports done
            // only after every output field is set.
            output_polyhedron = Polyhedron.Cut(input_polyhedron, input_matrix);
            output_polyhedron.center_of_gravity = output_polyhedron.GetCenterOfGravity();
            output_polyhedron.Move(-output_polyhedron.center_of_gravity);
            output_polyhedron.bounding_sphere_radius = output_polyhedron.GetBoundingSphereRadius();
            Interlocked.Increment(ref finish_count);
        }

        public static void KickCut(Polyhedron polyhedron, Matrix matrix)
        {
            // Inputs and the zeroed counter are stored before Kick, so the worker reads this
            // call's values.
            input_polyhedron = polyhedron;
            input_matrix = matrix;
            Interlocked.Exchange(ref finish_count, 0);
            thread.Kick();
        }

        public static bool IsBusyCut()
        {
            // True while the counter is 0, from KickCut until the worker raises it; it is also
            // true before any job has been kicked, since the counter starts at 0.
            return finish_count.Equals(0);
        }

        public static Polyhedron JoinCut()
        {
            // Joins the thread and then returns whatever the last finished job stored; before any
            // job it returns null.
            thread.Join();
            return output_polyhedron;
        }


        /// <summary>
        /// Second slot, used by KickCut2, IsBusyCut2 and JoinCut2 exactly as the first slot's
        /// fields are used by their counterparts.
        /// </summary>
        private static SignalThread thread2;
        private static Polyhedron input_polyhedron2;
        private static Matrix input_matrix2;
        private static Polyhedron output_polyhedron2;
        private static int finish_count2;

        private static void WorkerJobCut2()
        {
            // Same cut, centroid, radius and move steps as WorkerJobCut, but on the second slot's
            // fields, with the counter again raised last.
            output_polyhedron2 = Polyhedron.Cut(input_polyhedron2, input_matrix2);
            output_polyhedron2.center_of_gravity = output_polyhedron2.GetCenterOfGravity();
            output_polyhedron2.bounding_sphere_radius = output_polyhedron2.GetBoundingSphereRadius();
            output_polyhedron2.Move(-output_polyhedron2.center_of_gravity);
            Interlocked.Increment(ref finish_count2);
        }

        public static void KickCut2(Polyhedron polyhedron, Matrix matrix)
        {
            // Stores the second slot's inputs and zeroes its counter before Kick, as KickCut does
            // for the first.
            input_polyhedron2 = polyhedron;
            input_matrix2 = matrix;
            Interlocked.Exchange(ref finish_count2, 0);
            thread2.Kick();
        }

        public static bool IsBusyCut2()
        {
            // True from KickCut2 until WorkerJobCut2 raises the counter, and also before the first
            // kick.
            return finish_count2.Equals(0);
        }

        public static Polyhedron JoinCut2()
        {
            // Returns the second slot's output after the join, null before any job.
            thread2.Join();
            return output_polyhedron2;
        }


        // 多面体を切る
        public static Polyhedron Cut(Polyhedron p, Matrix m)
        {
            // No retry limit: the loop runs until TryToCut succeeds. Appending a translation after
            // m moves every world Z by eps, and eps flips sign and doubles each time, so the
            // plane's net offset goes +1e-7, -1e-7, +3e-7, -5e-7 and so on, trying both sides with
            // growing steps.
            Polyhedron cut_p;
            int c = 0;
            float eps = 0.0000001f;
            while (!TryToCut(p, m, out cut_p))
            {
                // Cut keeps Z at least 0 in the transformed frame, so nudging Z here moves the
                // cutting plane itself.
                m *= Matrix.CreateTranslation(0.0f, 0.0f, eps);
                c++;
                eps = -eps * 2.0f;
            }
            return cut_p;
        }

        // danger zone
        private static bool TryToCut(Polyhedron p, Matrix m, out Polyhedron cut_p)
        {
            // Starts as an empty shape, so when the cut removes everything the method can return
            // true with no faces; every false return makes Cut retry with a shifted plane.
            cut_p = new Polyhedron(new List<Vector3>(), new List<List<int>>());

            p.ToWorld(m);

            // vl collects the kept vertices in local coordinates and vxl maps each new index back
            // to its old one; a vertex with world Z exactly 0 counts as kept.
            List<Vector3> vl = new List<Vector3>(256);
            List<int> vxl = new List<int>(256);
            for (int i = 0; i < p.world_vertex_list.Length; i++)
            {
                Vector3 v = p.world_vertex_list[i];
                if (v.Z >= 0)
                {
                    vl.Add(p.vertex_list[i]);
                    vxl.Add(i);
                }
            }
            List<List<int>> pl = new List<List<int>>(256);
            List<CrossPolygon> cpl = new List<CrossPolygon>(256);
            foreach (List<int> l in p.polygon_list)
            {
                // Walks each face's corners: kept corners are carried over through their new
                // index, and a crossing vertex is inserted wherever an edge changes side, so a
                // face cut once yields its kept part plus two new corners.
                CrossPolygon cp = new CrossPolygon();
                cp.use = false;
                int cc = 0;
                List<int> nl = new List<int>();
                for (int i = 0; i < l.Count; i++)
                {
                    int ii = (i + 1) % l.Count;
                    Vector3 a = p.world_vertex_list[l[i]];
                    Vector3 b = p.world_vertex_list[l[ii]];
                    if (a.Z >= 0)
                    {
                        nl.Add(vxl.IndexOf(l[i]));
                    }
                    // One end at Z at least 0 and the other below 0; an edge with both ends
                    // exactly on the plane is not treated as crossing.
                    if ((a.Z >= 0 && b.Z < 0) || (a.Z < 0 && b.Z >= 0))
                    {
                        CrossEdge e = new CrossEdge();
                        e.vx0 = l[i];
                        e.vx1 = l[ii];

                        int ci = vl.Count;
                        int k;
                        // The neighbour across this edge walks it the other way, so an exit edge
                        // here is an entry edge there; comparing against e0 when exiting and e1
                        // when entering reuses that neighbour's crossing vertex. Only faces with
                        // two crossings already in cpl are searched.
                        for (k = 0; k < cpl.Count; k++)
                        {
                            CrossEdge ce =
                                a.Z >= 0 ? cpl[k].e0 : cpl[k].e1;
                            if (CrossEdge.isEqual(ce, e))
                            {
                                ci = a.Z >= 0 ? cpl[k].e0.new_vx : cpl[k].e1.new_vx;
                                break;
                            }
                        }
                        if (k == cpl.Count)
                        {
                            // The crossing is interpolated in local coordinates with the world-Z
                            // ratio, which is valid because an affine matrix keeps ratios along a
                            // segment; a.Z = 0.3 and b.Z = -0.1 give 0.75, three quarters of the
                            // way from a toward b. ci was set to vl.Count beforehand, so it is
                            // this new vertex's index.
                            vl.Add(Vector3.Lerp(p.vertex_list[l[i]], p.vertex_list[l[ii]], a.Z / (a.Z - b.Z)));
                        }
                        nl.Add(ci);
                        e.new_vx = ci;
                        if (a.Z >= 0)
                        {
                            cp.e1 = e;
                        }
                        else
                        {
                            cp.e0 = e;
                        }

                        // A face is stored on its second crossing; a third crossing means a
                        // non-convex face and makes the attempt fail.
                        if ((++cc) == 2)
                        {
                            cpl.Add(cp);
                        }
                        if (cc > 2)
                        {
                            return false;
                        }
                    }
                }
                // A face that only touches the plane keeps fewer than three corners and is
                // dropped.
                if (nl.Count >= 3)
                {
                    pl.Add(nl);
                }
            }
            // Nothing lies on the kept side, so the empty shape made at the start is the result.
            if (pl.Count == 0)
            {
                return true;
            }

            // Builds the cap face on the plane: each crossing face's exit edge is the next face's
            // entry edge, so the entry vertices are collected in that order until the chain
            // returns to face 0; a missing link returns false.
            if (cpl.Count > 0)
            {
                List<int> nl = new List<int>();
                int k = 0;
                int j = 0;
                for (; ; )
                {
                    cpl[j].use = true;
                    nl.Add(cpl[j].e0.new_vx);
                    // k stays 0, so this asks whether the current face leads back to the starting
                    // face and closes the loop.
                    if (CrossEdge.isEqual(cpl[j].e1, cpl[k].e0))
                    {
                        pl.Add(nl);
                        break;
                    }
                    int i;
                    for (i = 0; i < cpl.Count; i++)
                    {
                        if (!cpl[i].use &&
                            CrossEdge.isEqual(cpl[j].e1, cpl[i].e0)) break;
                    }
                    if (i == cpl.Count)
                    {
                        return false;
                    }
                    j = i;
                }
            }

            // Any two exactly equal positions fail the attempt, for example a kept vertex at Z = 0
            // whose neighbour lies below the plane, which lerps to t = 0 and duplicates that
            // vertex.
            for (int i = 0; i < vl.Count - 1; ++i)
            {
                for (int j = i + 1; j < vl.Count; ++j)
                {
                    if (vl[i].X == vl[j].X &&
                        vl[i].Y == vl[j].Y &&
                        vl[i].Z == vl[j].Z)
                    {
                        return false;
                    }
                }
            }
            // For faces with more than three corners, fans from the last corner and requires every
            // fan triangle's normal to point the same way as the first (positive dot); collinear
            // corners normalise to NaN and also fail, and triangles are not checked.
            foreach (List<int> l in pl)
            {
                if (l.Count == 3) continue;
                Vector3 v01 = Vector3.Normalize(Vector3.Cross(vl[l[0]] - vl[l[l.Count - 1]], vl[l[1]] - vl[l[l.Count - 1]]));
                if (float.IsNaN(v01.X) ||
                    float.IsNaN(v01.Y) ||
                    float.IsNaN(v01.Z))
                {
                    return false;
                }
                for (int i = 1; i < l.Count - 2; i++)
                {
                    Vector3 v0 = Vector3.Normalize(Vector3.Cross(vl[l[i]] - vl[l[l.Count - 1]], vl[l[i + 1]] - vl[l[l.Count - 1]]));
                    if (float.IsNaN(v0.X) ||
                        float.IsNaN(v0.Y) ||
                        float.IsNaN(v0.Z))
                    {
                        return false;
                    }
                    float c = Vector3.Dot(v0, v01);
                    if (c <= 0)
                    {
                        return false;
                    }
                }
            }

            // The constructor copies vl and pl and computes normals, giving the kept part in the
            // input's local coordinates.
            cut_p = new Polyhedron(vl, pl);

            return true;
        }

        // 同じ頂点をもつポリゴンの削除
        public static Polyhedron ReduceSameVertex(Polyhedron p)
        {
            // Repeatedly merges the closest pair of vertices while it is within 1e-6 and stops at
            // the first pair that is farther or cannot be merged; each round builds new face
            // lists, so p's own lists and vertices are left unchanged.
            List<Vector3> vl = new List<Vector3>(p.vertex_list);
            List<List<int>> pl = p.polygon_list;
            float dist = 0.000001f;

            for (; ; )
            {
                // 一番近い頂点を探す
                int n0, n1;
                // SearchNearest scans i < j, so n0 is always the lower index.
                float min = SearchNearest(vl, out n0, out n1);
                if (min > dist) break;

                // 圧縮動作の成功フラグ : false で失敗
                bool r = true;
                // n0-n1 をつないで四角形をつくるポリゴンがある
                bool s = false;

                // n0-n1 が含まれているかのチェック
                foreach (List<int> l in pl)
                {
                    // Classifies every face holding both vertices: neighbours along the face are
                    // fine, opposite corners of a quad set s, and any other placement sets r.
                    int c0 = l.IndexOf(n0);
                    int c1 = l.IndexOf(n1);
                    if (c0 >= 0 && c1 >= 0)
                    {
                        // n0-n1 が近接している (n0>n1 の場合もあるので両方を確認)
                        if ((c0 + 1) % l.Count == c1 || (c1 + 1) % l.Count == c0)
                        {
                            continue;
                        }
                        // n0-n1 が対面にある
                        else if ((c0 + 2) % l.Count == c1 || (c1 + 2) % l.Count == c0)
                        {
                            if (l.Count == 4)
                            {
                                // n0-n1 が2つの三角形の1辺になっている
                                s = true;
                            }
                            else
                            {
                                // 四角形以外のポリゴンでは制御できない
                                r = false;
                            }
                        }
                        else
                        {
                            // あるはずのない論理
                            r = false;
                        }
                    }
                    else if (c0 < 0)
                    {
                        // なにもしない
                        // 対象とするポリゴンは n0-n1 を含まない
                    }
                }
                // Either case stops all merging, keeping the remaining close pairs as they are.
                if (!r || s) break;

                // とりあえず同じ場所におく
                vl[n1] = vl[n0] = (vl[n0] + vl[n1]) * 0.5f;

                // n0 の頂点を消去
                vl.RemoveAt(n0);

                // n0 のポリゴンを消去
                List<List<int>> _pl = new List<List<int>>();
                // Removing n0 shifts every later index down by one, so n1 becomes n1 - 1. With n0
                // = 2 and n1 = 5, face [1,2,5,7] becomes [1,4,6], and [2,8,9,4], which holds n0
                // but not n1, becomes [4,7,8,3] after n0 is replaced by n1.
                foreach (List<int> l in pl)
                {
                    int c0 = l.IndexOf(n0);
                    int c1 = l.IndexOf(n1);
                    if (c0 >= 0)
                    {
                        // n0-n1 が含まれているポリゴンなら
                        if (l.Count != 3)
                        {
                            // 圧縮されたポリゴンを削除
                            if (c1 >= 0) // n0-n1
                            {
                                List<int> _nl = new List<int>();
                                foreach (int i in l)
                                {
                                    if (i != n0)
                                    {
                                        _nl.Add(i > n0 ? i - 1 : i);
                                    }
                                }
                                _pl.Add(_nl);
                            }
                            else
                            {
                                List<int> _nl = new List<int>();
                                foreach (int i in l)
                                {
                                    int ii = i == n0 ? n1 : i;
                                    _nl.Add(ii > n0 ? ii - 1 : ii);
                                }
                                _pl.Add(_nl);
                            }
                        }
                    }
                    else
                    {
                        // n0, n1 が含まれていないポリゴンならコピーする
                        List<int> _nl = new List<int>();
                        foreach (int i in l)
                        {
                            _nl.Add(i > n0 ? i - 1 : i);
                        }
                        _pl.Add(_nl);
                    }
                }
                pl = _pl;
            }

            // Builds the result from the reduced lists, recomputing normals.
            return new Polyhedron(vl, pl);
        }

        private static float SearchNearest(List<Vector3> vl, out int ni, out int nj)
        {
            // Brute-force search over all pairs; with fewer than two vertices it returns 1e30 and
            // -1 indices, which the caller's 1e-6 threshold rejects, and on ties the first pair
            // found wins.
            float min = 1e+30f;
            ni = nj = -1;
            for (int i = 0; i < vl.Count - 1; i++)
            {
                for (int j = i + 1; j < vl.Count; j++)
                {
                    float d = Vector3.Distance(vl[i], vl[j]);
                    if (d < min)
                    {
                        min = d;
                        ni = i;
                        nj = j;
                    }
                }
            }
            return min;
        }

        // dangerous zone
        public static Polyhedron Intersection(Polyhedron p0, Matrix m0, Polyhedron p1, Matrix m1)
        {
            // p0 is placed in world space by m0, and each of its faces in turn cuts the running
            // result cp, which starts as p1.
            p0.ToWorld(m0);
            Matrix im1 = Matrix.Invert(m1);
            Polyhedron cp = p1;
            foreach (List<int> l in p0.polygon_list)
            {
                // Face normal comes from world vertices with the same fan rule as CalcNormalList.
                Vector3 n = Vector3.Zero;
                for (int i = 1; i < l.Count - 1; i++)
                {
                    Vector3 v0 = p0.world_vertex_list[l[i]] - p0.world_vertex_list[l[0]];
                    Vector3 v1 = p0.world_vertex_list[l[i + 1]] - p0.world_vertex_list[l[0]];
                    n = Vector3.Normalize(Vector3.Cross(v1, v0));
                    if (n.LengthSquared() > 0.5f) break;
                }
                // With a face normal parallel to Z, CreateLookAt with (0,0,1) as up gives NaN in
                // its X and Y columns only; Cut reads only the Z of each vertex, which stays right.
                Matrix m =
                    im1 *
                    Matrix.CreateTranslation(-p0.world_vertex_list[l[0]]) *
                    Matrix.CreateLookAt(Vector3.Zero, n, new Vector3(0, 0, 1));
                // Under XNA's row-vector order, m takes cp's local vertices through the inverse of
                // m1, shifts the face's first world corner to the origin, then applies a view
                // looking along n, which sends points on n's side to negative Z; Cut keeps Z at
                // least 0, the side opposite n. TryToCut keeps vertex_list values, so the result
                // stays in cp's own vertex coordinates.
                cp = Polyhedron.Cut(cp, m);
                // Once a cut removes everything, later faces cannot add anything back.
                if (cp.polygon_list.Count == 0) return cp;
            }
            // Successive cuts through nearly the same points can leave vertices closer than 1e-6
            // apart; they are merged here.
            cp = Polyhedron.ReduceSameVertex(cp);

            return cp;
        }

        public static Polyhedron CreateAsteroid(int seed)
        {
            // Slices a cube with 32 random planes.
            RandomMT r = new RandomMT(seed);
            // ベースの塊をつくる
            Polyhedron r0 = CreateRegularPolyhedron(6);
            // The offset runs from 0.4 at i = 0 to about 0.497 at i = 31. Because the translation
            // comes after the rotations, each cut keeps points whose rotated Z is at least minus
            // the offset; the cube's vertices sit at 0.57735 per axis, so the first planes lie
            // inside it.
            for (int i = 0; i < 32; i++)
            {
                Matrix m =
                    Matrix.CreateRotationX(2.0f * FMath.PI * r.NextFloat()) *
                    Matrix.CreateRotationY(2.0f * FMath.PI * r.NextFloat()) *
                    Matrix.CreateTranslation(
                        0,
                        0,
                        0.4f + 0.2f * i / 64);
                r0 = Polyhedron.Cut(r0, m);
            }

            return r0;
        }

        // モノリス
        public static Polyhedron CreateMonolith()
        {
            // The cube's edge is 2 × 0.57735, about 1.155, so the result measures about 0.128 by
            // 0.513 by 1.155.
            Polyhedron r0 = CreateRegularPolyhedron(6);
            r0.Scale(1.0f / 9.0f, 4.0f / 9.0f, 1.0f);

            return r0;
        }

        // 正四面体を 0.6 倍にして反転した正四面体と交差
        public static Polyhedron CreateTruncatedTetrahedron()
        {
            return Polyhedron.Intersection(
                CreateRegularPolyhedron(4),
                Matrix.CreateScale(0.6f),
                CreateRegularPolyhedron(4),
                Matrix.CreateRotationY(MathHelper.Pi) * Matrix.CreateRotationX(MathHelper.Pi));
        }

        // 切頂六面体 : 正八面体を 1.393847 倍にして正六面体と交差
        public static Polyhedron CreateTruncatedHexahedron()
        {
            return Polyhedron.Intersection(
                CreateRegularPolyhedron(8),
                Matrix.CreateScale(1.393847f),
                CreateRegularPolyhedron(6),
                Matrix.Identity);
        }

        // 切頂八面体 : 正六面体を 1.1547 倍にして正八面体と交差
        public static Polyhedron CreateTruncatedOctahedron()
        {
            return Polyhedron.Intersection(
                CreateRegularPolyhedron(6),
                Matrix.CreateScale(1.1547f),
                CreateRegularPolyhedron(8),
                Matrix.Identity);
        }

        // 切頂十二面体 : 正十二面体を 0.859037 倍にして正二十面体と交差
        public static Polyhedron CreateTruncatedDodecahedron()
        {
            return Polyhedron.Intersection(
                CreateRegularPolyhedron(12),
                Matrix.CreateScale(0.859037f),
                CreateRegularPolyhedron(20),
                Matrix.CreateRotationY((float)System.Math.PI / 5));
        }

        // 切頂二十面体 : 正二十面体を 0.968364 倍にして正十二面体と交差
        public static Polyhedron CreateTruncatedIcosahedron()
        {
            return Polyhedron.Intersection(
                CreateRegularPolyhedron(20),
                Matrix.CreateScale(0.968364f),
                CreateRegularPolyhedron(12),
                Matrix.CreateRotationY((float)-System.Math.PI / 5));
        }

        // 二十・十二面体 : 正十二面体を 0.9116237 倍にして正二十面体と交差
        public static Polyhedron CreateIcosidodecahedron()
        {
            return Polyhedron.Intersection(
                CreateRegularPolyhedron(12),
                Matrix.CreateScale(0.9116237f),
                CreateRegularPolyhedron(20),
                Matrix.CreateRotationY((float)System.Math.PI / 5));
        }

        // 立方八面体 : 正八面体を 1.15 倍にして正六面体と交差
        public static Polyhedron CreateCuboctahedron()
        {
            return Polyhedron.Intersection(
                CreateRegularPolyhedron(8),
                Matrix.CreateScale(1.15f),
                CreateRegularPolyhedron(6),
                Matrix.Identity);
        }


        // 模様付き正多面体を作る
        public static Polyhedron Emboss(Polyhedron poly, float frame, float height)
        {
            // Emboss on face pn drops that face and appends the new faces at the end, so faces
            // with lower indices keep their positions; going from the last original face down to 0
            // reaches each original face exactly once.
            for (int s = poly.polygon_list.Count, i = 0; i < s; i++)
            {
                poly = Polyhedron.Emboss(poly, s - 1 - i, frame, height);
            }
            return poly;
        }

        public static Polyhedron Emboss(Polyhedron poly, int pn, float frame, float height)
        {
            // Replaces face pn with a frame strip, a raised wall and a raised top; the face is
            // pushed outward for positive height along its local normal.
            List<int> l = poly.polygon_list[pn];
            Vector3 n = poly.normal_list[pn];

            // centroid
            Vector3 c = new Vector3(0, 0, 0);
            // The centroid is the plain average of the corners, not an area centroid.
            foreach (int i in l)
            {
                c += poly.vertex_list[i];
            }
            c *= 1.0f / l.Count;

            List<Vector3> vl = new List<Vector3>(poly.vertex_list);
            // Each corner moves a fixed distance frame toward the centroid, not a fixed fraction;
            // a corner lying on the centroid normalises a zero vector and gives NaN.
            foreach (int i in l)
            {
                Vector3 v = Vector3.Normalize(c - poly.vertex_list[i]);
                vl.Add(poly.vertex_list[i] + v * frame);
            }
            foreach (int i in l)
            {
                Vector3 v = Vector3.Normalize(c - poly.vertex_list[i]);
                // Raised copies of the inset corners, shifted by height along the face's local
                // normal.
                vl.Add(poly.vertex_list[i] + v * frame + n * height);
            }

            List<List<int>> pl = new List<List<int>>();
            // New vertices start at ivl: inset corners at ivl to ivl + count - 1, raised corners
            // after them.
            int ivl = poly.vertex_list.Length;
            for (int i = 0; i < poly.polygon_list.Count; i++)
            {
                // Kept faces are added as the same list objects, but the constructor copies them.
                if (i != pn)
                {
                    pl.Add(poly.polygon_list[i]);
                }
            }
            List<int> tl = new List<int>();
            for (int i = 0; i < l.Count; i++)
            {
                tl.Add(ivl + l.Count + i);
            }
            pl.Add(tl);

            // Per original edge: a quad from the two original corners to their inset copies (the
            // flat frame) and a quad from the inset pair up to the raised pair (the wall). A cube
            // face with 4 corners adds 8 vertices and swaps 1 face for 9, so embossing every cube
            // face gives 56 vertices and 54 faces.
            for (int i = 0; i < l.Count; i++)
            {
                List<int> el = new List<int>();
                el.Add(l[i]);
                el.Add(l[(i + 1) % l.Count]);
                el.Add(ivl + (i + 1) % l.Count);
                el.Add(ivl + i);
                pl.Add(el);

                List<int> sl = new List<int>();
                sl.Add(ivl + i);
                sl.Add(ivl + (i + 1) % l.Count);
                sl.Add(ivl + l.Count + (i + 1) % l.Count);
                sl.Add(ivl + l.Count + i);
                pl.Add(sl);
            }

            return new Polyhedron(vl, pl);
        }

        // 二十・十二面体 (正十二面体と正二十面体の共通部分) の倍率を探す
        public static Polyhedron CreateIcosidodecahedron0()
        {
            // Bisects the scale u between 0.85 and 0.95.
            Polyhedron p = null;
            float s0 = 0.85f, s1 = 0.95f;
            // Loops while s1 - s0 exceeds 1e-7; halving a 0.1 interval takes about 20 rounds, the
            // first trying u = 0.9.
            while (s0 - s1 < -0.0000001f)
            {
                float u = (s0 + s1) * 0.5f;
                p = Polyhedron.Intersection(CreateRegularPolyhedron(12), Matrix.CreateScale(u), CreateRegularPolyhedron(20), Matrix.CreateRotationY((float)System.Math.PI / 5));

                // The first face that is neither a triangle nor a pentagon decides the step: a
                // hexagon lowers the upper bound to u, and a quadrilateral or a face with more
                // than six corners raises the lower bound.
                foreach (List<int> l in p.polygon_list)
                {
                    if (l.Count == 3 || l.Count == 5) continue;
                    if (l.Count == 6)
                    {
                        s1 = u;
                        break;
                    }
                    if (l.Count == 4)
                    {
                        s0 = u;
                        break;
                    }
                    if (l.Count > 6)
                    {
                        s0 = u;
                        break;
                    }
                    else
                    {
                        float d0 = Vector3.Distance(p.vertex_list[l[0]], p.vertex_list[l[1]]);
                        float d1 = Vector3.Distance(p.vertex_list[l[2]], p.vertex_list[l[3]]);
                        float a = d0 - d1;
                        if (a == 0)
                        {
                            s0 = s1 = u;
                            break;
                        }
                        else if (a < 0)
                        {
                            s0 = u;
                        }
                        else
                        {
                            s1 = u;
                        }
                    }
                    break;
                }
            }

            {
                string s = "";
                foreach (List<int> l in p.polygon_list)
                {
                    s += l.Count.ToString() + " ";
                }
            }

            return p;
        }

        // 双錐
        public static Polyhedron CreateTrapezohedron(int n)
        {
            // The first pyramid is nudged down by 1e-6 in Y; the second is flipped upside down
            // about X after a Y turn of half a turn plus π/n, so its base corners fall between the
            // first's. The centre of gravity is then moved to the origin.
            Polyhedron p =
                Polyhedron.Intersection(CreateRegularPyramid(n), Matrix.CreateTranslation(0, -1e-6f, 0),
                    CreateRegularPyramid(n), Matrix.CreateRotationY((float)Math.PI + (float)Math.PI / n) * Matrix.CreateRotationX((float)Math.PI));
            p.MoveToCenterOfGravity();
            return p;
        }

        // 底面多角形の角柱形状の穴ブロック
        public static Polyhedron CreatePrismHole(int n, float radius)
        {
            // Vertex layout: outer ring of radius 1 at indices 0 to n-1 (Y = -0.5) and n to 2n-1
            // (Y = 0.5), then an inner ring of the given radius at 2n to 3n-1 (Y = -0.5) and 3n to
            // 4n-1 (Y = 0.5).
            List<Vector3> vl = new List<Vector3>();
            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    Vector3 v;
                    v.X = (float)Math.Sin(System.Math.PI * 2 * i / n);
                    v.Y = j - 0.5f;
                    v.Z = (float)Math.Cos(System.Math.PI * 2 * i / n);
                    vl.Add(v);
                }
            }
            // Same angles as the outer ring, so each inner corner lines up radially with an outer
            // one.
            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    Vector3 v;
                    v.X = radius * (float)Math.Sin(System.Math.PI * 2 * i / n);
                    v.Y = j - 0.5f;
                    v.Z = radius * (float)Math.Cos(System.Math.PI * 2 * i / n);
                    vl.Add(v);
                }
            }

            List<List<int>> pl = new List<List<int>>();

            // Per step the four quads are the outer wall, the ring at Y = -0.5, the inner wall and
            // the ring at Y = 0.5, in that order, giving 4n faces in all. With a radius between 0
            // and 1 the shape has a through hole and is not convex, so IsInner's face-by-face test
            // does not describe it.
            for (int i = 0; i < n; i++)
            {
                int x = (i + 1) % n;

                List<int> side0 = new List<int>();
                side0.Add(0 * n + x);
                side0.Add(0 * n + i);
                side0.Add(1 * n + i);
                side0.Add(1 * n + x);
                pl.Add(side0);

                List<int> top = new List<int>();
                top.Add(2 * n + x);
                top.Add(2 * n + i);
                top.Add(0 * n + i);
                top.Add(0 * n + x);
                pl.Add(top);

                List<int> bottom = new List<int>();
                bottom.Add(3 * n + x);
                bottom.Add(3 * n + i);
                bottom.Add(2 * n + i);
                bottom.Add(2 * n + x);
                pl.Add(bottom);

                List<int> side1 = new List<int>();
                side1.Add(1 * n + x);
                side1.Add(1 * n + i);
                side1.Add(3 * n + i);
                side1.Add(3 * n + x);
                pl.Add(side1);
            }

            return new Polyhedron(vl, pl);
        }

        // 底面多角形の角錐形状の星形ブロック
        public static Polyhedron CreateStarPyramid(int nh, float radius)
        {
            // Index 0 is the apex at Y = 0.5, indices 1 to n the base ring, and index n + 1 the
            // base centre.
            List<Vector3> vl = new List<Vector3>();

            vl.Add(new Vector3(0, 0.5f, 0));

            // The ring has 2·nh points: even indices at radius, odd at 1, so with a radius below 1
            // the odd points form the star's tips.
            int n = nh * 2;
            for (int i = 0; i < n; i++)
            {
                Vector3 v;
                float r = (i & 1) == 0 ? radius : 1;
                v.X = r * (float)Math.Sin(System.Math.PI * 2 * i / n);
                v.Y = -0.5f;
                v.Z = r * (float)Math.Cos(System.Math.PI * 2 * i / n);
                vl.Add(v);
            }

            vl.Add(new Vector3(0, -0.5f, 0));

            List<List<int>> pl = new List<List<int>>();

            for (int i = 0; i < n; i++)
            {
                List<int> top = new List<int>();
                top.Add(0);
                top.Add(1 + (i + 1) % n);
                top.Add(1 + i);
                pl.Add(top);
            }

            // Each base quad joins the centre to three consecutive ring points starting at an even
            // one, so nh quads cover the base, one per tip.
            for (int i = 0; i < n; i += 2)
            {
                List<int> bottom = new List<int>();
                bottom.Add(1 + n);
                bottom.Add(1 + i);
                bottom.Add(1 + i + 1);
                bottom.Add(1 + (i + 2) % n);
                pl.Add(bottom);
            }

            return new Polyhedron(vl, pl);
        }

        // 底面多角形の角柱形上の星形ブロック
        public static Polyhedron CreateStar(int n, float radius)
        {
            // Each layer is a centre point followed by 2n ring points with even indices at radius
            // and odd at 1; the bottom layer starts at index 0 and the top at index h.
            List<Vector3> vl = new List<Vector3>();
            for (int j = 0; j < 2; j++)
            {
                vl.Add(new Vector3(0, j - 0.5f, 0));
                for (int i = 0; i < 2 * n; i++)
                {
                    Vector3 v;
                    float r = (i & 1) == 0 ? radius : 1;
                    v.X = r * (float)Math.Sin(System.Math.PI * i / n);
                    v.Y = j - 0.5f;
                    v.Z = r * (float)Math.Cos(System.Math.PI * i / n);
                    vl.Add(v);
                }
            }

            List<List<int>> pl = new List<List<int>>();

            // h = 1 + 2n is the top layer's centre index. Each cap quad joins a centre to three
            // consecutive ring points starting at an even one; the top cap lists them in reverse
            // so its normal points the other way.
            int h = 1 + n * 2;
            for (int i = 0; i < n; i++)
            {
                List<int> s = new List<int>();
                s.Add(0);
                s.Add(1 + i * 2);
                s.Add(1 + i * 2 + 1);
                s.Add(1 + (i * 2 + 2) % (2 * n));
                pl.Add(s);
            }
            for (int i = 0; i < n; i++)
            {
                List<int> s = new List<int>();
                s.Add(h);
                s.Add(h + 1 + (i * 2 + 2) % (2 * n));
                s.Add(h + 1 + i * 2 + 1);
                s.Add(h + 1 + i * 2);
                pl.Add(s);
            }
            // Side quads join ring point i to i + 1 on both layers, 2n of them around the outline.
            for (int i = 0; i < 2 * n; i++)
            {
                List<int> s = new List<int>();
                s.Add(1 + (i + 1) % (2 * n));
                s.Add(1 + i);
                s.Add(h + 1 + i);
                s.Add(h + 1 + (i + 1) % (2 * n));
                pl.Add(s);
            }

            return new Polyhedron(vl, pl);
        }

        // 歯車形状ブロック
        public static Polyhedron CreateGear(int n, float radius)
        {
            // Each layer is a centre point followed by 4n ring points at angle (i - 0.5)·π / (2n);
            // for n = 8 the step is 11.25° and point 0 sits at -5.625°.
            List<Vector3> vl = new List<Vector3>();
            for (int j = 0; j < 2; j++)
            {
                vl.Add(new Vector3(0, j - 0.5f, 0));
                for (int i = 0; i < 4 * n; i++)
                {
                    Vector3 v;
                    // Bit 1 of i picks the radius, so points 0,1 of every group of four use radius
                    // and points 2,3 use 1.
                    float r = (i & 2) == 0 ? radius : 1;
                    v.X = r * (float)Math.Sin(System.Math.PI * (i - 0.5f) / n / 2);
                    v.Y = j - 0.5f;
                    v.Z = r * (float)Math.Cos(System.Math.PI * (i - 0.5f) / n / 2);
                    vl.Add(v);
                }
            }

            List<List<int>> pl = new List<List<int>>();

            int h = 1 + 4 * n;
            // Per group of four, two triangles fan from the centre over points i to i + 1 and i +
            // 1 to i + 4, and a quad covers i + 1 to i + 4, which has radius, 1, 1, radius corners
            // and forms the tooth when radius is below 1.
            for (int i = 0; i < 4 * n; i += 4)
            {
                List<int> s0 = new List<int>();
                s0.Add(0);
                s0.Add(1 + i);
                s0.Add(1 + i + 1);
                pl.Add(s0);

                List<int> s1 = new List<int>();
                s1.Add(0);
                s1.Add(1 + i + 1);
                s1.Add(1 + (i + 4) % (4 * n));
                pl.Add(s1);

                List<int> s2 = new List<int>();
                s2.Add(1 + i + 1);
                s2.Add(1 + i + 2);
                s2.Add(1 + i + 3);
                s2.Add(1 + (i + 4) % (4 * n));
                pl.Add(s2);
            }
            for (int i = 0; i < 4 * n; i += 4)
            {
                List<int> s0 = new List<int>();
                s0.Add(h + 1 + i + 1);
                s0.Add(h + 1 + i);
                s0.Add(h);
                pl.Add(s0);

                List<int> s1 = new List<int>();
                s1.Add(h + 1 + (i + 4) % (4 * n));
                s1.Add(h + 1 + i + 1);
                s1.Add(h);
                pl.Add(s1);

                List<int> s2 = new List<int>();
                s2.Add(h + 1 + (i + 4) % (4 * n));
                s2.Add(h + 1 + i + 3);
                s2.Add(h + 1 + i + 2);
                s2.Add(h + 1 + i + 1);
                pl.Add(s2);
            }
            // Side quads around all 4n outline points, joining the two layers.
            for (int i = 0; i < 4 * n; i++)
            {
                List<int> s = new List<int>();
                s.Add(1 + (i + 1) % (4 * n));
                s.Add(1 + i);
                s.Add(h + 1 + i);
                s.Add(h + 1 + (i + 1) % (4 * n));
                pl.Add(s);
            }

            return new Polyhedron(vl, pl);
        }

        // 底面多角形の角柱状の、底面の角度をずらしたブロック
        public static Polyhedron CreateRegularAntiPrism(int n)
        {
            // The upper ring is turned by π/n relative to the lower one, placing each upper corner
            // between two lower ones.
            List<Vector3> vl = new List<Vector3>();
            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    Vector3 v;
                    v.X = (float)Math.Sin(System.Math.PI * 2 * i / n + j * System.Math.PI / n);
                    v.Y = j - 0.5f;
                    v.Z = (float)Math.Cos(System.Math.PI * 2 * i / n + j * System.Math.PI / n);
                    vl.Add(v);
                }
            }

            List<List<int>> pl = new List<List<int>>();

            // Each step adds one triangle with two lower corners and one with two upper corners,
            // 2n side triangles in total.
            for (int i = 0; i < n; i++)
            {
                List<int> top = new List<int>();
                top.Add((i + 1) % n);
                top.Add(i);
                top.Add(n + i);
                pl.Add(top);

                List<int> side = new List<int>();
                side.Add((i + 1) % n);
                side.Add(n + i);
                side.Add(n + (i + 1) % n);
                pl.Add(side);
            }

            // The lower cap lists 0 to n-1 in order and the upper cap lists 2n-1 down to n, so the
            // two caps face opposite ways.
            for (int j = 0; j < 2; j++)
            {
                List<int> bottom = new List<int>();
                for (int i = 0; i < n; i++)
                {
                    bottom.Add(j == 0 ? i : 2 * n - 1 - i);
                }
                pl.Add(bottom);
            }

            return new Polyhedron(vl, pl);
        }

        // 底面多角形の台形状ブロック
        public static Polyhedron CreateTrapezoid(float n, float ir)
        {
            // Builds one sector of a ring split into n parts: corners at angles ±π/n for radius 1
            // and ir, on two layers. With n = 4 the outer corners sit at X = 0.707 and Z = ±0.707.
            List<Vector3> vl = new List<Vector3>();

            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < 2; i++)
                {
                    Vector3 v = new Vector3();
                    float r = i == 0 ? 1 : ir;
                    v.X = (float)(System.Math.Cos(System.Math.PI / n) * r);
                    v.Y = j - 0.5f;
                    v.Z = (float)(System.Math.Sin(System.Math.PI / n) * r);
                    vl.Add(v);
                    v.Z = -v.Z;
                    vl.Add(v);
                }
            }

            // The eight corners are listed with bit 0 choosing the Z sign, bit 1 the radius and
            // bit 2 the layer, and hexahedron_poly's faces are reused on that index order.
            return new Polyhedron(vl, hexahedron_poly);
        }

        // L字型のテトロミノ
        public static Polyhedron CreateTetrominoL()
        {
            List<Vector3> vl = new List<Vector3>(new Vector3[]
            {
                new Vector3(-1, 0.5f, -2),
                new Vector3(0, 0.5f, -2),
                new Vector3(0, 0.5f, 0),
                new Vector3(1, 0.5f, 0),
                new Vector3(1, 0.5f, 1),
                new Vector3(-1, 0.5f, 1),
                new Vector3(-1, -0.5f, -2),
                new Vector3(0, -0.5f, -2),
                new Vector3(0, -0.5f, 0),
                new Vector3(1, -0.5f, 0),
                new Vector3(1, -0.5f, 1),
                new Vector3(-1, -0.5f, 1)
            });

            // The L outline is not convex, so its top and bottom are split into two convex quads
            // each; every face can then be fanned from one corner as GetTriangleCount,
            // CalcNormalList and the volume sums do.
            List<List<int>> pl = new List<List<int>>(new List<int>[]
            {
                new List<int>(new int[]{ 0,1,2,5 }),
                new List<int>(new int[]{ 2,3,4,5 }),
                new List<int>(new int[]{ 6,11,8,7 }),
                new List<int>(new int[]{ 8,11,10,9 }),
                new List<int>(new int[]{ 0,6,7,1 }),
                new List<int>(new int[]{ 1,7,8,2 }),
                new List<int>(new int[]{ 2,8,9,3 }),
                new List<int>(new int[]{ 3,9,10,4 }),
                new List<int>(new int[]{ 4,10,11,5 }),
                new List<int>(new int[]{ 5,11,6,0 }),
            });

            return new Polyhedron(vl, pl);
        }

        // S字型のテトロミノ
        public static Polyhedron CreateTetrominoS()
        {
            List<Vector3> vl = new List<Vector3>(new Vector3[]
            {
                new Vector3(-1.0f, 0.5f, -2),
                new Vector3(0.0f, 0.5f, -2),
                new Vector3(0.0f, 0.5f, -1),
                new Vector3(1.0f, 0.5f, -1),
                new Vector3(1.0f, 0.5f, 1),
                new Vector3(0.0f, 0.5f, 1),
                new Vector3(0.0f, 0.5f, 0),
                new Vector3(-1.0f, 0.5f, 0),
                new Vector3(-1.0f, -0.5f, -2),
                new Vector3(0.0f, -0.5f, -2),
                new Vector3(0.0f, -0.5f, -1),
                new Vector3(1.0f, -0.5f, -1),
                new Vector3(1.0f, -0.5f, 1),
                new Vector3(0.0f, -0.5f, 1),
                new Vector3(0.0f, -0.5f, 0),
                new Vector3(-1.0f, -0.5f, 0)
            });

            List<List<int>> pl = new List<List<int>>(new List<int>[]
            {
                new List<int>(new int[]{ 0,1,2,7 }),
                new List<int>(new int[]{ 2,3,6,7 }),
                new List<int>(new int[]{ 3,4,5,6 }),
                new List<int>(new int[]{ 8,15,10,9 }),
                new List<int>(new int[]{ 10,15,14,11 }),
                new List<int>(new int[]{ 11,14,13,12 }),
                new List<int>(new int[]{ 0,8,9,1 }),
                new List<int>(new int[]{ 1,9,10,2 }),
                new List<int>(new int[]{ 2,10,11,3 }),
                new List<int>(new int[]{ 3,11,12,4 }),
                new List<int>(new int[]{ 4,12,13,5 }),
                new List<int>(new int[]{ 5,13,14,6 }),
                new List<int>(new int[]{ 6,14,15,7 }),
                new List<int>(new int[]{ 7,15,8,0 })
            });

            return new Polyhedron(vl, pl);
        }

        // T字型のテトロミノ
        public static Polyhedron CreateTetrominoT()
        {
            List<Vector3> vl = new List<Vector3>(new Vector3[]
            {
                new Vector3(-1, 0.5f, -2),
                new Vector3(0, 0.5f, -2),
                new Vector3(0, 0.5f, -1),
                new Vector3(1, 0.5f, -1),
                new Vector3(1, 0.5f, 0),
                new Vector3(0, 0.5f, 0),
                new Vector3(0, 0.5f, 1),
                new Vector3(-1, 0.5f, 1),
                new Vector3(-1, -0.5f, -2),
                new Vector3(0, -0.5f, -2),
                new Vector3(0, -0.5f, -1),
                new Vector3(1, -0.5f, -1),
                new Vector3(1, -0.5f, 0),
                new Vector3(0, -0.5f, 0),
                new Vector3(0, -0.5f, 1),
                new Vector3(-1, -0.5f, 1)
            });

            List<List<int>> pl = new List<List<int>>(new List<int>[]
            {
                new List<int>(new int[]{ 0,1,2 }),
                new List<int>(new int[]{ 2,3,4,5 }),
                new List<int>(new int[]{ 5,6,7 }),
                new List<int>(new int[]{ 0,2,5,7 }),
                new List<int>(new int[]{ 8,10,9 }),
                new List<int>(new int[]{ 10,13,12,11 }),
                new List<int>(new int[]{ 13,15,14 }),
                new List<int>(new int[]{ 8,15,13,10 }),
                new List<int>(new int[]{ 0,8,9,1 }),
                new List<int>(new int[]{ 1,9,10,2 }),
                new List<int>(new int[]{ 2,10,11,3 }),
                new List<int>(new int[]{ 3,11,12,4 }),
                new List<int>(new int[]{ 4,12,13,5 }),
                new List<int>(new int[]{ 5,13,14,6 }),
                new List<int>(new int[]{ 6,14,15,7 }),
                new List<int>(new int[]{ 7,15,8,0 })
            });

            return new Polyhedron(vl, pl);
        }


        /// <summary>
        /// Shared static data; the constructor copies it, so changing a shape built from it leaves
        /// these lists unchanged.
        /// </summary>
        public static List<Vector3> IsoscelesRightTrianglePrism_vertex =
            new List<Vector3>(new Vector3[]
            {
                new Vector3(-1, 0.5f, -1),
                new Vector3(1, 0.5f, 1),
                new Vector3(-1, 0.5f, 1),
                new Vector3(-1, -0.5f, -1),
                new Vector3(1, -0.5f, 1),
                new Vector3(-1, -0.5f, 1)
            });

        /// <summary>
        /// Two triangular caps and three rectangular sides.
        /// </summary>
        public static List<List<int>> IsoscelesRightTrianglePrism_poly =
            new List<List<int>>(new List<int>[]
            {
                new List<int>(new int[]{ 0,1,2 }),
                new List<int>(new int[]{ 3,5,4 }),
                new List<int>(new int[]{ 0,3,4,1 }),
                new List<int>(new int[]{ 1,4,5,2 }),
                new List<int>(new int[]{ 2,5,3,0 })
            });

        public static Polyhedron CreateIsoscelesRightTrianglePrism()
        {
            return new Polyhedron(
                Polyhedron.IsoscelesRightTrianglePrism_vertex,
                Polyhedron.IsoscelesRightTrianglePrism_poly);
        }

        // 底面多角形の角柱
        public static Polyhedron CreateRegularPrism(int n)
        {
            // Corner i of each ring lies at angle 2π·i/n, the lower ring at indices 0 to n-1 and
            // the upper at n to 2n-1.
            List<Vector3> vl = new List<Vector3>();
            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    Vector3 v;
                    v.X = (float)Math.Sin(System.Math.PI * 2 * i / n);
                    v.Y = j - 0.5f;
                    v.Z = (float)Math.Cos(System.Math.PI * 2 * i / n);
                    vl.Add(v);
                }
            }

            List<List<int>> pl = new List<List<int>>();
            for (int i = 0; i < n; i++)
            {
                List<int> s = new List<int>();
                s.Add((i + 1) % n);
                s.Add(i);
                s.Add(n + i);
                s.Add(n + (i + 1) % n);
                pl.Add(s);
            }
            // The lower cap is listed in order and the upper one reversed, so the caps face
            // opposite ways.
            for (int k = 0; k < 2; k++)
            {
                List<int> l = new List<int>();
                for (int i = 0; i < n; i++)
                {
                    l.Add(k == 0 ? i : 2 * n - 1 - i);
                }
                pl.Add(l);
            }

            return new Polyhedron(vl, pl);
        }

        // 底面多角形の角錐
        public static Polyhedron CreateRegularPyramid(int n)
        {
            // Index 0 is the apex at Y = 0.5 and indices 1 to n the base ring at Y = -0.5.
            List<Vector3> vl = new List<Vector3>();

            vl.Add(new Vector3(0, 0.5f, 0));

            for (int i = 0; i < n; i++)
            {
                Vector3 v;
                v.X = (float)Math.Sin(System.Math.PI * 2 * i / n);
                v.Y = -0.5f;
                v.Z = (float)Math.Cos(System.Math.PI * 2 * i / n);
                vl.Add(v);
            }

            List<List<int>> pl = new List<List<int>>();
            for (int i = 0; i < n; i++)
            {
                List<int> s = new List<int>();
                s.Add(0);
                s.Add(1 + (i + 1) % n);
                s.Add(1 + i);
                pl.Add(s);
            }
            // The base lists the ring in order, the opposite turn to the side triangles' (apex, i
            // + 1, i) at their shared edges.
            List<int> bottom = new List<int>();
            for (int i = 0; i < n; i++)
            {
                bottom.Add(1 + i);
            }
            pl.Add(bottom);

            return new Polyhedron(vl, pl);
        }


        public static Polyhedron CreateRegularPolyhedronIndex(int index)
        {
            // Index 0 to 4 picks a face count from nt; any other index falls back to 4, the
            // tetrahedron.
            int n = index < 0 || index > 4 ? 4 : Polyhedron.nt[index];
            return CreateRegularPolyhedron(n);
        }

        public static Polyhedron CreateRegularPolyhedron(int n)
        {
            // Every face count other than 6, 8, 12 and 20 also yields the tetrahedron.
            switch (n)
            {
                default: return new Polyhedron(tetrahedron_vertex, tetrahedron_poly);
                case 6: return new Polyhedron(hexahedron_vertex, hexahedron_poly);
                case 8: return new Polyhedron(octahedron_vertex, octahedron_poly);
                case 12: return new Polyhedron(dodecahedron_vertex, dodecahedron_poly);
                case 20: return new Polyhedron(icosahedron_vertex, icosahedron_poly);
            }
        }

        /// <summary>
        /// Face counts of the five regular solids in the order CreateRegularPolyhedronIndex uses.
        /// </summary>
        private static int[] nt = new int[] { 4, 6, 8, 12, 20 };

        // 正二十面体
        public static List<Vector3> icosahedron_vertex =
            new List<Vector3>(new Vector3[]
            {
                new Vector3(-O, 0.0f, T),
                new Vector3(-O, 0.0f, -T),
                new Vector3(O, 0.0f, T),
                new Vector3(O, 0.0f, -T),
                new Vector3(0.0f, T, -O),
                new Vector3(0.0f, -T, -O),
                new Vector3(0.0f, T, O),
                new Vector3(0.0f, -T, O),
                new Vector3(T, -O, 0.0f),
                new Vector3(-T, -O, 0.0f),
                new Vector3(T, O, 0.0f),
                new Vector3(-T, O, 0.0f)
            });

        /// <summary>
        /// Twenty triangles over the twelve icosahedron vertices.
        /// </summary>
        public static List<List<int>> icosahedron_poly =
            new List<List<int>>(new List<int>[]
            {
                new List<int>(new int[]{ 0, 6, 2 }),
                new List<int>(new int[]{ 0, 11, 6 }),
                new List<int>(new int[]{ 0, 9, 11 }),
                new List<int>(new int[]{ 0, 7, 9 }),
                new List<int>(new int[]{ 0, 2, 7 }),
                new List<int>(new int[]{ 3, 4, 1 }),
                new List<int>(new int[]{ 3, 10, 4 }),
                new List<int>(new int[]{ 3, 8, 10 }),
                new List<int>(new int[]{ 3, 5, 8 }),
                new List<int>(new int[]{ 3, 1, 5 }),
                new List<int>(new int[]{ 4, 6, 11 }),
                new List<int>(new int[]{ 4, 11, 1 }),
                new List<int>(new int[]{ 1, 11, 9 }),
                new List<int>(new int[]{ 1, 9, 5 }),
                new List<int>(new int[]{ 5, 9, 7 }),
                new List<int>(new int[]{ 5, 7, 8 }),
                new List<int>(new int[]{ 8, 7, 2 }),
                new List<int>(new int[]{ 8, 2, 10 }),
                new List<int>(new int[]{ 10, 2, 6 }),
                new List<int>(new int[]{ 10, 6, 4 })
            });

        // 正四面体
        public static List<Vector3> tetrahedron_vertex =
            new List<Vector3>(new Vector3[]
            {
                new Vector3(0.0f, 1.0f, 0.0f),
                new Vector3(0.94280905f, -0.33333334f, 0.0f),
                new Vector3(-0.47140452f, -0.33333334f, 0.8164966f),
                new Vector3(-0.47140452f, -0.33333334f, -0.8164966f)
            });

        /// <summary>
        /// Every tetrahedron vertex lies at distance 1 from the origin; for example 0.94280905² +
        /// 0.33333334² is about 1.
        /// </summary>
        public static List<List<int>> tetrahedron_poly =
            new List<List<int>>(new List<int>[]
            {
                new List<int>(new int[]{ 0, 1, 2 }),
                new List<int>(new int[]{ 0, 2, 3 }),
                new List<int>(new int[]{ 0, 3, 1 }),
                new List<int>(new int[]{ 1, 3, 2 })
            });


        // 正六面体
        public static List<Vector3> hexahedron_vertex =
            new List<Vector3>(new Vector3[]
                {
                    new Vector3(-0.57735026f, -0.57735026f, -0.57735026f),
                    new Vector3(0.57735026f, -0.57735026f, -0.57735026f),
                    new Vector3(-0.57735026f, 0.57735026f, -0.57735026f),
                    new Vector3(0.57735026f, 0.57735026f, -0.57735026f),
                    new Vector3(-0.57735026f, -0.57735026f, 0.57735026f),
                    new Vector3(0.57735026f, -0.57735026f, 0.57735026f),
                    new Vector3(-0.57735026f, 0.57735026f, 0.57735026f),
                    new Vector3(0.57735026f, 0.57735026f, 0.57735026f)
                });

        /// <summary>
        /// Six quads; the hexahedron's corners are 0.57735026 per axis, about 1 from the origin,
        /// with bit 0 of the index giving the X sign, bit 1 the Y sign and bit 2 the Z sign.
        /// </summary>
        public static List<List<int>> hexahedron_poly =
            new List<List<int>>(new List<int>[]
            {
                new List<int>(new int[]{ 0, 1, 3, 2 }),
                new List<int>(new int[]{ 1, 5, 7, 3 }),
                new List<int>(new int[]{ 4, 6, 7, 5 }),
                new List<int>(new int[]{ 0, 2, 6, 4 }),
                new List<int>(new int[]{ 2, 3, 7, 6 }),
                new List<int>(new int[]{ 0, 4, 5, 1 })
            });


        // 正八面体
        public static List<Vector3> octahedron_vertex =
            new List<Vector3>(new Vector3[]
                {
                    new Vector3(-1, 0.0f, 0.0f),
                    new Vector3(1, 0.0f, 0.0f),
                    new Vector3(0.0f, -1, 0.0f),
                    new Vector3(0.0f, 1, 0.0f),
                    new Vector3(0.0f, 0.0f, -1),
                    new Vector3(0.0f, 0.0f, 1)
                });

        /// <summary>
        /// Eight triangles over the six axis points at distance 1.
        /// </summary>
        public static List<List<int>> octahedron_poly =
            new List<List<int>>(new List<int>[]
            {
                new List<int>(new int[]{ 0, 3, 5 }),
                new List<int>(new int[]{ 0, 5, 2 }),
                new List<int>(new int[]{ 0, 2, 4 }),
                new List<int>(new int[]{ 0, 4, 3 }),
                new List<int>(new int[]{ 1, 3, 4 }),
                new List<int>(new int[]{ 1, 4, 2 }),
                new List<int>(new int[]{ 1, 2, 5 }),
                new List<int>(new int[]{ 1, 5, 3 })
            });

        // 正12面体
        public static List<Vector3> dodecahedron_vertex =
            new List<Vector3>(new Vector3[]
                {
                    new Vector3(1, 0f, DZ)*DS,
                    new Vector3(C72, S72, DZ)*DS,
                    new Vector3(-C36, S36, DZ)*DS,
                    new Vector3(-C36, -S36, DZ)*DS,
                    new Vector3(C72, -S72, DZ)*DS,
                    new Vector3(X, 0f, -C72)*DS,
                    new Vector3(1.3090171f, S72, C72)*DS,
                    new Vector3(.5f, 1.5388418f, -C72)*DS,
                    new Vector3(-.5f, 1.5388418f, C72)*DS,
                    new Vector3(-1.3090171f, S72, -C72)*DS,
                    new Vector3(-X, 0f, C72)*DS,
                    new Vector3(-1.3090171f, -S72, -C72)*DS,
                    new Vector3(-.5f, -1.5388418f, C72)*DS,
                    new Vector3(.5f, -1.5388418f, -C72)*DS,
                    new Vector3(1.3090171f, -S72, C72)*DS,
                    new Vector3(-1, 0f, -DZ)*DS,
                    new Vector3(-C72, -S72, -DZ)*DS,
                    new Vector3(C36, -S36, -DZ)*DS,
                    new Vector3(C36, S36, -DZ)*DS,
                    new Vector3(-C72, S72, -DZ)*DS
                });

        /// <summary>
        /// Twelve pentagons over the twenty dodecahedron vertices.
        /// </summary>
        public static List<List<int>> dodecahedron_poly =
            new List<List<int>>(new List<int>[]
            {
                new List<int>(new int[]{ 0, 1, 2, 3, 4 }),
                new List<int>(new int[]{ 1, 0, 5, 6, 7 }),
                new List<int>(new int[]{ 2, 1, 7, 8, 9 }),
                new List<int>(new int[]{ 3, 2, 9, 10, 11 }),
                new List<int>(new int[]{ 4, 3, 11, 12, 13 }),
                new List<int>(new int[]{ 0, 4, 13, 14, 5 }),
                new List<int>(new int[]{ 18, 19, 8, 7, 6 }),
                new List<int>(new int[]{ 17, 18, 6, 5, 14 }),
                new List<int>(new int[]{ 16, 17, 14, 13, 12 }),
                new List<int>(new int[]{ 15, 16, 12, 11, 10 }),
                new List<int>(new int[]{ 19, 15, 10, 9, 8 }),
                new List<int>(new int[]{ 19, 18, 17, 16, 15 })
            });


        /// <summary>
        /// Nine RGBA colours, each with alpha 1.
        /// </summary>
        public static Vector4[] color_table = new Vector4[]
        {
            new Vector4(1, 0.5f, 0, 1),
            new Vector4(1, 0, 0.5f, 1),
            new Vector4(0.5f, 1, 0, 1),
            new Vector4(0, 1, 0.5f, 1),
            new Vector4(0.5f, 0, 1, 1),
            new Vector4(0, 0.5f, 1, 1),
            new Vector4(0.5f, 1, 1, 1),
            new Vector4(1, 0.5f, 1, 1),
            new Vector4(1, 1, 0.5f, 1)
        };
    }
}
