/*
 * Collects one world matrix per visible instance each frame and draws them in batches through
 * EdgeShape. Add copies the matrix into one or more of four lists (high, low, shadow map, HUD)
 * chosen by ShapeType flags. It can pack an RGB colour into M14, M24, M34 and a shape index into
 * M44, the fourth column that an affine XNA world matrix otherwise leaves as 0, 0, 0, 1. Subclass
 * draw overrides pass those lists to EdgeShape, and ClearDraw empties them so each frame starts
 * fresh. CoordinateInfo carries the texture-mapping settings given to EdgeShape when a single
 * shape is built.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace MySystem {

    // --------------- ---------------
    // 形状を管理するためのクラス
    // --------------- ---------------
    public abstract class ShapeBase :IDisposable
    {

        // 使用するテクスチャ
        protected Texture2D texture = null;

        // 色を送り込む
        public static void SetColor(ref Matrix m, Vector3 vc)
        {
            // Only the fourth column's top three entries change; M44 keeps its value.
            m.M14 = vc.X;
            m.M24 = vc.Y;
            m.M34 = vc.Z;
        }

        // 色と情報を送り込む
        public static void SetColorShapeIndex(ref Matrix m, Vector3 vc, int shape_index)
        {
            m.M14 = vc.X;
            m.M24 = vc.Y;
            m.M34 = vc.Z;
            // The index is stored as a float in M44, replacing its usual 1.
            m.M44 = shape_index;
        }


        // 見え確認をクリア
        public void ClearDraw()
        {
            // Must run each frame before the Add calls, or earlier frames' instances stay listed
            // and are drawn again.
            visibles_high.Clear();
            visibles_low.Clear();
            shadowMaps.Clear();
            visibles_hud.Clear();
        }

        public void ClearUpdate()
        {

        }

        // 削除
        public virtual void Dispose()
        { 
        }
        public virtual void DrawHigh()
        {
        }
        public virtual void DrawLow()
        {
        }
        public virtual void DrawShadowMap()
        {
        }

        // --------------- ---------------
        // 見え確認をリストに追加
        // --------------- ---------------
        void Add(ShapeType type, ref Matrix m)
        {
            // Flags are tested independently, so one call can place the same matrix in several
            // lists; Matrix is a struct, so each list holds its own copy.
            if (type.HasFlag(ShapeType.High))
                visibles_high.Add(m);
            if (type.HasFlag(ShapeType.Low))
                visibles_low.Add(m);
            if (type.HasFlag(ShapeType.ShadowMap))
                shadowMaps.Add (m);
            if (type.HasFlag(ShapeType.Hud))
                visibles_hud.Add(m);
        }

        // --------------- ---------------
        // 見え確認をリストに追加するラッパー
        // --------------- ---------------
        public void Add(ShapeType type, Matrix m, Color c)
        {
            // Color becomes 0-1 floats per channel before packing.
            SetColor(ref m, c.ToVector3());
            Add(type, ref m);
        }
        public void Add(ShapeType type, Matrix m, Vector3 vc)
        {
            SetColor(ref m, vc);
            Add(type, ref m);
        }
        public void Add(ShapeType type,int shape_index, Matrix m, Color c)
        {
            SetColorShapeIndex(ref m, c.ToVector3(), shape_index);
            Add(type, ref m);
        }
        public void Add(ShapeType type, int shape_index, Matrix m, Vector3 vc)
        {
            SetColorShapeIndex(ref m, vc, shape_index);
            Add(type, ref m);
        }
        /// <summary>
        /// No colour is written, so whatever the caller put in the fourth column is kept.
        /// </summary>
        public void Add(ShapeType type, Matrix m)
        {
            Add(type, ref m);
        }
        public void Add(ShapeType type, int shape_index, Matrix m)
        {
            // Colour is packed as zero alongside the index.
            SetColorShapeIndex(ref m, Vector3.Zero, shape_index);
            Add(type, ref m);
        }


        /// <summary>
        /// Initial capacity 58 (19 + 39); the lists grow past it as needed.
        /// </summary>
        protected List<Matrix> visibles_high = new List<Matrix>(19 + 39);
        protected List<Matrix> visibles_low = new List<Matrix>(19 + 39);
        protected List<Matrix> visibles_hud = new List<Matrix>(19 + 39);
        protected List<Matrix> shadowMaps = new List<Matrix>(19 + 39);  // 影表示用

        /// <summary>
        /// Default bevel width; constructors taking bevelWidth replace it.
        /// </summary>
        protected float BevelWidth = 0.02f;
    }

    // --------------- ---------------
    // 単一の形状を管理する
    // --------------- ---------------
    public class ShapeOne : ShapeBase
    {
        EdgeShape shape;

        public ShapeOne(Polyhedron p)
        {
            // Default mapping: Cube type with identity UV transforms.
            shape = new EdgeShape(p, new CoordinateInfo());
        }
        public ShapeOne(Polyhedron p, Texture2D texture, CoordinateInfo coordinateInfo)
        {
            shape = new EdgeShape(p, coordinateInfo);

            this.texture = texture;
        }
        public ShapeOne(Polyhedron p, float bevelWidth)
        {
            shape = new EdgeShape(p, new CoordinateInfo());
            base.BevelWidth = bevelWidth;
        }
        public ShapeOne(Polyhedron p, Texture2D texture, CoordinateInfo coordinateInfo, float bevelWidth)
        {
            shape = new EdgeShape(p, coordinateInfo);

            this.texture = texture;
            base.BevelWidth = bevelWidth;
        }
        public override void Dispose()
        {
            shape.Dispose();
        }
        public override void DrawHigh()
        {
            // Empty lists are skipped so EdgeShape is not called with nothing to draw.
            if (visibles_high.Count > 0)
                shape.Draw(visibles_high, texture, BevelWidth);
        }
        public override void DrawLow()
        {
            if (visibles_low.Count > 0)
                shape.Draw(visibles_low, texture, BevelWidth);
        }
        public override void DrawShadowMap()
        {
            if (shadowMaps.Count > 0)
                shape.DrawShadowMap(shadowMaps);
        }
    }

    /// <summary>
    /// Issues one EdgeShape.Draw call per instance from shared vertex data rather than one call per
    /// list, and keeps the base no-op DrawShadowMap and Dispose.
    /// </summary>
    public class ShapePolyhedron : ShapeBase
    {
        EdgeShape.VertexDecl[] vertexDecls;

        public ShapePolyhedron(EdgeShape.VertexDecl[] vertexDecls)
        {
            this.vertexDecls = vertexDecls;
        }
        public ShapePolyhedron(EdgeShape.VertexDecl[] vertexDecls, float bevelWidth)
        {
            this.vertexDecls = vertexDecls;
            base.BevelWidth = bevelWidth;
        }
        public override void DrawHigh()
        {
            foreach (var m in visibles_high)
            {
                EdgeShape.Draw(vertexDecls, m, texture, BevelWidth);
            }
        }
        public override void DrawLow()
        {
            foreach (var m in visibles_low)
            {
                EdgeShape.Draw(vertexDecls, m, texture, BevelWidth);
            }
        }
    }

    // 形状をいくつか管理
    public class ShapeSet : ShapeBase
    {
        /// <summary>
        /// One EdgeShape built from all the polyhedrons; DrawSet draws every listed instance.
        /// </summary>
        EdgeShape shapes;

        public ShapeSet(Polyhedron[] polyhedrons)
        {
            shapes = new EdgeShape(polyhedrons);
        }

        public ShapeSet(Polyhedron[] polyhedrons, float bevelWidth)
        {
            shapes = new EdgeShape(polyhedrons);
            base.BevelWidth = bevelWidth;
        }

        public override void Dispose()
        {
            shapes.Dispose();
        }
        public override void DrawHigh()
        {
            if (visibles_high.Count > 0)
                shapes.DrawSet(visibles_high, texture, BevelWidth);
        }
        public override void DrawLow()
        {
            if (visibles_low.Count > 0)
                shapes.DrawSet(visibles_low, texture, BevelWidth);
        }
        public int ShapeCount
        {
            // Length of the EdgeShape's ShapeVertexCount array.
            get { return shapes.ShapeVertexCount.Length; }
        }
    }

    // --------------- ---------------
    // テクスチャの貼りかた
    // --------------- ---------------
    public class CoordinateInfo
    {
        /// <summary>
        /// Constructors that omit a UV matrix set it to identity; the default type is Cube.
        /// </summary>
        public CoordinateType type;
        public Matrix transformUV;
        public Matrix postTransformUV;
        public CoordinateInfo()
        {
            type = CoordinateType.Cube;
            transformUV = Matrix.Identity;
            postTransformUV = Matrix.Identity;
        }
        public CoordinateInfo(CoordinateType type, Matrix transformUV)
        {
            this.type = type;
            this.transformUV = transformUV;
            postTransformUV = Matrix.Identity;
        }
        public CoordinateInfo(CoordinateType type, Matrix transformUV, Matrix postTransformUV)
        {
            this.type = type;
            this.transformUV = transformUV;
            this.postTransformUV = postTransformUV;
        }
    }
}
