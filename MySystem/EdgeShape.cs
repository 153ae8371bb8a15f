/*
 * Builds GPU vertex data from polyhedra and draws it with one shared edge effect. LoadContent
 * stores the device and effect in static fields, so it must run before any EdgeShape is
 * constructed or drawn. CreateVertexDecl splits each polygon into a triangle fan, computes UVs by
 * a selectable projection, and writes each triangle's corners, nearby polygon vertices and
 * neighbouring face normals into all three of its vertices. The constructors upload that data to
 * vertex and index buffers; the array constructor pads every shape to the same slot size so that
 * one buffer holds several shapes. SetupEffectCommon sets scene-wide effect parameters, and the
 * Draw methods set per-draw parameters and send world matrices in batches of at most
 * MaxInstanceCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Utility;
using Microsoft.Xna.Framework.Content;

namespace MySystem
{
    /// <summary>
    /// EdgeシェープはこのゲームのPolyhedronシェープを表現するクラスです。
    /// </summary>
    public class EdgeShape : IDisposable
    {
        const String EFFECT_PATH_S = @"shader\Edge";
        /// <summary>
        /// Batch size for instanced drawing: it sizes the Worlds arrays, the instance index stream
        /// and the index buffers, and a batch is flushed whenever this many matrices have been
        /// collected.
        /// </summary>
        public const int MaxInstanceCount = 58;
        /// <summary>
        /// 静的データ群です。
        /// </summary>
        static GraphicsDevice device;
        /// <summary>
        /// One effect is shared by every shape, so parameters set by SetupEffectCommon stay in
        /// place for all later draws until they are overwritten.
        /// </summary>
        static Effect effect;
        /// <summary>
        /// Holds the indices 0, 1, 2 and so on for the static Draw, so that vertex arrays up to its
        /// length need no index buffer allocation of their own.
        /// </summary>
        static short[] StaticIndexBuf;
        // Second vertex stream: the instance index 0..MaxInstanceCount-1 as one float (usage
        // BlendIndices, index 0; TextureCoordinate 7 is the UV), read by the Edge shader to pick
        // Worlds[i]. OpenGL has no vertex fetch, so instances are drawn with DrawInstancedPrimitives.
        static VertexBuffer instanceIndexBuffer;
        // 頂点バッファです。  
        VertexBuffer vb;
        // インデックス バッファです。  
        IndexBuffer ib;
        /// <summary>
        /// Filled by the array constructor with each shape's vertex count before padding, in the
        /// same order as the polyhedron array.
        /// </summary>
        public int[] ShapeVertexCount;
        /// <summary>
        /// Slot size in vertices: shape i starts at vertex i * MaxVertexCount in vb. It is always a
        /// multiple of 3, because each polygon adds (count - 2) * 3 vertices.
        /// </summary>
        int MaxVertexCount;
        //静的な関数
        public static void LoadContent(GraphicsDevice device, ContentManager content)
        {
            // The constructors and draw methods read this static device, so LoadContent has to be
            // called first.
            EdgeShape.device = device;
            effect = content.Load<Effect>(EFFECT_PATH_S);
            // Sequential indices let DrawUserIndexedPrimitives draw the vertex array in order, as
            // if it were not indexed.
            StaticIndexBuf = new short[3072];
            for (int i = 0; i < StaticIndexBuf.Length; i++)
                StaticIndexBuf[i] = (short)i;
            // Instance i holds the float value i; with a per-instance binding, each drawn instance
            // reads its own number.
            float[] instanceIndex = new float[MaxInstanceCount];
            for (int i = 0; i < instanceIndex.Length; i++)
                instanceIndex[i] = i;
            // One float per element at offset 0, using BlendIndices slot 0, with MaxInstanceCount
            // entries in all.
            instanceIndexBuffer = new VertexBuffer(device, new VertexDeclaration(new VertexElement(0, VertexElementFormat.Single, VertexElementUsage.BlendIndices, 0)), MaxInstanceCount, BufferUsage.WriteOnly);
            instanceIndexBuffer.SetData(instanceIndex);
        }
        //シェープを作成します。
        public EdgeShape(Polyhedron polyhedron, CoordinateInfo coordinateInfo)
        {
            // Polyhedronからシェープ描画用の頂点配列を作成します。
            VertexDecl[] vertexDecls = CreateVertexDecl(polyhedron, coordinateInfo);

            // 頂点バッファを作り、頂点配列をバッファに埋めます。
            vb = new VertexBuffer(device, typeof(VertexDecl), vertexDecls.Length, BufferUsage.WriteOnly);
            // The index buffer below holds MaxInstanceCount times the vertex count as a plain
            // sequence 0, 1, 2 and so on.
            vb.SetData<VertexDecl>(vertexDecls);
            // インデックス バッファを作ります。
            ushort[] indices = new ushort[MaxInstanceCount * vertexDecls.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = (ushort)i;
            }
            // The 16-bit format matches the ushort array, so SetData is given the same element
            // type that the buffer was declared with.
            ib = new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            ib.SetData<ushort>(indices);
        }
        //Polyhedron群からシェープを作成します。
        public EdgeShape(Polyhedron[] polyhedrons)
        {
            // First pass: counts the triangle-list vertices of every shape and finds the largest,
            // which becomes the slot size for all shapes.
            ShapeVertexCount = new int[polyhedrons.Length];
            MaxVertexCount = 0;
            for (int i = 0; i < polyhedrons.Length; i++)
            {
                Polyhedron p = polyhedrons[i];
                int vertexCount = 0;
                for (int j = 0; j < p.polygon_list.Count; j++)
                {
                    List<int> polyIndexList = p.polygon_list[j];
                    // A polygon with n vertices yields n - 2 fan triangles of 3 vertices each; a
                    // pentagon gives (5 - 2) * 3 = 9.
                    vertexCount += ((polyIndexList.Count - 2) * 3);
                }
                ShapeVertexCount[i] = vertexCount;
                if (vertexCount > MaxVertexCount)
                {
                    MaxVertexCount = vertexCount;
                }
            }
            List<VertexDecl> vertexDeclList = new List<VertexDecl>();
            for (int i = 0; i < polyhedrons.Length; i++)
            {
                Polyhedron p = polyhedrons[i];
                VertexDecl[] vertexDecls = CreateVertexDecl(p);
                vertexDeclList.AddRange(vertexDecls);
                // Pads the shape up to the slot size with default vertices. With shapes of 12 and
                // 36 vertices, MaxVertexCount is 36, shape 0 gets 24 padding vertices and the
                // buffer holds 72 in total.
                for (int j = 0; j < MaxVertexCount - ShapeVertexCount[i]; j++)
                {
                    vertexDeclList.Add(new VertexDecl());
                }
            }
            // 頂点バッファを作り、頂点配列をバッファに埋めます。
            vb = new VertexBuffer(device, typeof(VertexDecl), vertexDeclList.Count, BufferUsage.WriteOnly);
            vb.SetData<VertexDecl>(vertexDeclList.ToArray());
            // インデックス バッファを作ります。
            ushort[] indices = new ushort[MaxInstanceCount * MaxVertexCount];
            // A sequential index list sized for MaxInstanceCount full slots; startIndex in
            // DrawSlots picks one slot out of it.
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = (ushort)i;
            }
            // The element count equals indices.Length, so the buffer is filled exactly by the
            // SetData call below.
            ib = new IndexBuffer(device, IndexElementSize.SixteenBits, MaxInstanceCount * MaxVertexCount, BufferUsage.WriteOnly);
            ib.SetData<ushort>(indices);
        }
        //Polyhedronから頂点配列を作る。
        public static VertexDecl[] CreateVertexDecl(Polyhedron polyhedron)
        {
            // Uses a default CoordinateInfo, so UVs come from its default type and transforms.
            return CreateVertexDecl(polyhedron, new CoordinateInfo());
        }

        /// <summary>
        /// Returns a triangle list with three VertexDecl entries per fan triangle; the polygon
        /// order and the fan order within each polygon are kept.
        /// </summary>
        public static VertexDecl[] CreateVertexDecl(Polyhedron polyhedron, CoordinateInfo coordinateInfo)
        {

            //Polyhedronを頂点配列に変換
            //まず作業用変数定義
            //UV座標は各面のNormalの最長軸で決まる

            VertexDecl vd1 = new VertexDecl();
            // vd1 to vd3 are reused for every triangle; storing a struct into the array copies it,
            // so each array slot keeps its own values.
            VertexDecl vd2 = new VertexDecl();
            VertexDecl vd3 = new VertexDecl();
            //最終的な配列の大きさを求める
            int totalPolygonVertexCount = 0;
            // Sizes the output exactly, using the same (count - 2) * 3 rule as the array
            // constructor, so the two counts agree.
            for (int i = 0; i < polyhedron.polygon_list.Count; i++)
            {
                totalPolygonVertexCount += ((polyhedron.polygon_list[i].Count - 2) * 3);
            }
            //配列をつくる。
            VertexDecl[] vertexDecls = new VertexDecl[totalPolygonVertexCount];
            //ポリゴンを分割して配列生成する
            int vertexArrayCounter = 0;
            for (int i = 0; i < polyhedron.polygon_list.Count; i++)
            {
                //このポリゴン
                List<int> polyIndexList = polyhedron.polygon_list[i];
                // The fan is anchored at the polygon's last vertex p; q is its first vertex and r
                // the vertex just before p.
                int p_index = polyIndexList[polyIndexList.Count - 1];
                int q_index = polyIndexList[0];
                int r_index = polyIndexList[polyIndexList.Count - 2];
                // For a quad [a, b, c, d] this gives p = d and the triangles (d, a, b) and (d, b,
                // c); h never reaches p.
                for (int j = 0; j < polyIndexList.Count - 2; j++)
                {
                    int g_index = polyIndexList[j];
                    // j + 1 is at most Count - 2 here, so the modulo never wraps.
                    int h_index = polyIndexList[(j + 1) % polyIndexList.Count];
                    // Positions are stored with w = 0.
                    vd1.Position = new Vector4(polyhedron.vertex_list[p_index], 0f);
                    vd2.Position = new Vector4(polyhedron.vertex_list[g_index], 0f);
                    vd3.Position = new Vector4(polyhedron.vertex_list[h_index], 0f);
                    //テクスチャ座標計算
                    Vector3 v = Vector3.Transform(polyhedron.vertex_list[p_index], coordinateInfo.transformUV);
                    // The UV source is each corner transformed by transformUV; v belongs to corner
                    // p, vd2v to g and vd3v to h.
                    Vector3 vd2v = Vector3.Transform(polyhedron.vertex_list[g_index], coordinateInfo.transformUV);
                    Vector3 vd3v = Vector3.Transform(polyhedron.vertex_list[h_index], coordinateInfo.transformUV);
                    //座標タイプ
                    switch (coordinateInfo.type)
                    {
                        case CoordinateType.Cube:
                            {
                                // The face normal picks one of six axis codes, and each code
                                // projects onto a different pair of transformed coordinates,
                                // flipped as the cases below show.
                                int longestAxis = getLongestAxis(polyhedron.normal_list[i]);
                                switch (longestAxis)
                                {
                                    case 0:
                                        vd1.UV = new Vector2(1 - v.Z, 1 - v.Y);
                                        vd2.UV = new Vector2(1 - vd2v.Z, 1 - vd2v.Y);
                                        vd3.UV = new Vector2(1 - vd3v.Z, 1 - vd3v.Y);
                                        break;
                                    case 1:
                                        vd1.UV = new Vector2(v.Z, 1 - v.Y);
                                        vd2.UV = new Vector2(vd2v.Z, 1 - vd2v.Y);
                                        vd3.UV = new Vector2(vd3v.Z, 1 - vd3v.Y);
                                        break;
                                    case 2:
                                        vd1.UV = new Vector2(v.X, v.Z);
                                        vd2.UV = new Vector2(vd2v.X, vd2v.Z);
                                        vd3.UV = new Vector2(vd3v.X, vd3v.Z);
                                        break;
                                    case 3:
                                        vd1.UV = new Vector2(v.X, 1 - v.Z);
                                        vd2.UV = new Vector2(vd2v.X, 1 - vd2v.Z);
                                        vd3.UV = new Vector2(vd3v.X, 1 - vd3v.Z);
                                        break;
                                    case 4:
                                        vd1.UV = new Vector2(v.X, 1 - v.Y);
                                        vd2.UV = new Vector2(vd2v.X, 1 - vd2v.Y);
                                        vd3.UV = new Vector2(vd3v.X, 1 - vd3v.Y);
                                        break;
                                    case 5:
                                        vd1.UV = new Vector2(1 - v.X, 1 - v.Y);
                                        vd2.UV = new Vector2(1 - vd2v.X, 1 - vd2v.Y);
                                        vd3.UV = new Vector2(1 - vd3v.X, 1 - vd3v.Y);
                                        break;
                                }
                            }
                            break;
                        // The Ortho types project every face along one fixed axis, whatever its
                        // normal is.
                        case CoordinateType.OrthoX:
                            vd1.UV = new Vector2(-v.Z, -v.Y);
                            vd2.UV = new Vector2(-vd2v.Z, -vd2v.Y);
                            vd3.UV = new Vector2(-vd3v.Z, -vd3v.Y);
                            break;
                        case CoordinateType.OrthoY:
                            vd1.UV = new Vector2(v.X, v.Z);
                            vd2.UV = new Vector2(vd2v.X, vd2v.Z);
                            vd3.UV = new Vector2(vd3v.X, vd3v.Z);
                            break;
                        case CoordinateType.OrthoZ:
                            vd1.UV = new Vector2(v.X, -v.Y);
                            vd2.UV = new Vector2(vd2v.X, -vd2v.Y);
                            vd3.UV = new Vector2(vd3v.X, -vd3v.Y);
                            break;
                        case CoordinateType.Dice:
                            {
                                // Dice places each face code in a 3-by-2 grid: U is scaled by 1/3
                                // and shifted by 0, 1/3 or 2/3, and V is scaled by 1/2 and shifted
                                // by 0 or 0.5.
                                int longestAxis = getLongestAxis(polyhedron.normal_list[i]);
                                switch (longestAxis)
                                {
                                    case 0:
                                        vd1.UV = new Vector2((1 - v.Z) * (1f / 3f) + 2f / 3f, (1 - v.Y) / 2f);
                                        vd2.UV = new Vector2((1 - vd2v.Z) * (1f / 3f) + 2f / 3f, (1 - vd2v.Y) / 2f);
                                        vd3.UV = new Vector2((1 - vd3v.Z) * (1f / 3f) + 2f / 3f, (1 - vd3v.Y) / 2f);
                                        break;
                                    case 1:
                                        vd1.UV = new Vector2(v.Z * (1f / 3f), (1 - v.Y) / 2f + 0.5f);
                                        vd2.UV = new Vector2(vd2v.Z * (1f / 3f), (1 - vd2v.Y) / 2f + 0.5f);
                                        vd3.UV = new Vector2(vd3v.Z * (1f / 3f), (1 - vd3v.Y) / 2f + 0.5f);
                                        break;
                                    case 2:
                                        vd1.UV = new Vector2(v.X * (1f / 3f), v.Z / 2f);
                                        vd2.UV = new Vector2(vd2v.X * (1f / 3f), vd2v.Z / 2f);
                                        vd3.UV = new Vector2(vd3v.X * (1f / 3f), vd3v.Z / 2f);
                                        break;
                                    case 3:
                                        vd1.UV = new Vector2(v.X * (1f / 3f) + 2f / 3f, (1 - v.Z) / 2f + 0.5f);
                                        vd2.UV = new Vector2(vd2v.X * (1f / 3f) + 2f / 3f, (1 - vd2v.Z) / 2f + 0.5f);
                                        vd3.UV = new Vector2(vd3v.X * (1f / 3f) + 2f / 3f, (1 - vd3v.Z) / 2f + 0.5f);
                                        break;
                                    case 4:
                                        // Example for code 4 with v = (0.5, 0.5, z): U = 0.5 / 3 +
                                        // 1/3 = 0.5 and V = (1 - 0.5) / 2 = 0.25, the centre of
                                        // the middle top cell.
                                        vd1.UV = new Vector2(v.X * (1f / 3f) + 1f / 3f, (1 - v.Y) / 2f);
                                        vd2.UV = new Vector2(vd2v.X * (1f / 3f) + 1f / 3f, (1 - vd2v.Y) / 2f);
                                        vd3.UV = new Vector2(vd3v.X * (1f / 3f) + 1f / 3f, (1 - vd3v.Y) / 2f);
                                        break;
                                    case 5:
                                        vd1.UV = new Vector2((1 - v.X) * (1f / 3f) + 1f / 3f, (1 - v.Y) / 2f + 0.5f);
                                        vd2.UV = new Vector2((1 - vd2v.X) * (1f / 3f) + 1f / 3f, (1 - vd2v.Y) / 2f + 0.5f);
                                        vd3.UV = new Vector2((1 - vd3v.X) * (1f / 3f) + 1f / 3f, (1 - vd3v.Y) / 2f + 0.5f);
                                        break;
                                }
                            }
                            break;
                    }
                    // postTransformUV is applied last, on top of whichever projection was chosen.
                    vd1.UV = Vector2.Transform(vd1.UV, coordinateInfo.postTransformUV);
                    vd2.UV = Vector2.Transform(vd2.UV, coordinateInfo.postTransformUV);
                    vd3.UV = Vector2.Transform(vd3.UV, coordinateInfo.postTransformUV);
                    //エッジ描画用インデックスを求める
                    int sp_index = h_index;
                    // sq is the polygon vertex after h. On the last fan triangle (j = Count - 3)
                    // it wraps to list[Count - 1], which is p.
                    int sq_index = polyIndexList[(j + 2) % polyhedron.polygon_list[i].Count];
                    // Looks up the polygon across each edge of interest: sr across the closing
                    // edge p-q, sa across g-h, sa_index2 across h-sq, sa_index3 across p-r and
                    // sa_index4 across g-qs.
                    int sr_index = polyhedron.GetPolygonAtEdge(i, new Polyhedron.Edge(p_index, q_index));
                    int sa_index = polyhedron.GetPolygonAtEdge(i, new Polyhedron.Edge(g_index, sp_index));
                    int sa_index2 = polyhedron.GetPolygonAtEdge(i, new Polyhedron.Edge(h_index, sq_index));
                    // qs is the polygon vertex before g; when j = 0 it wraps to list[Count - 1],
                    // which is p.
                    int qs_index = polyIndexList[(j - 1 + polyhedron.polygon_list[i].Count) % polyhedron.polygon_list[i].Count];
                    int sa_index3 = polyhedron.GetPolygonAtEdge(i, new Polyhedron.Edge(p_index, r_index));
                    int sa_index4 = polyhedron.GetPolygonAtEdge(i, new Polyhedron.Edge(g_index, qs_index));
                    // Negative lookup results are replaced by 0, so normal_list[0] is read in
                    // their place instead of an index outside the list.
                    if (sr_index < 0) sr_index = 0;
                    if (sa_index < 0) sa_index = 0;
                    if (sa_index2 < 0) sa_index2 = 0;
                    if (sa_index3 < 0) sa_index3 = 0;
                    if (sa_index4 < 0) sa_index4 = 0;
                    //頂点フォーマットに入力する
                    vd1.Normal = vd2.Normal = vd3.Normal =
                        new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(new Vector4(polyhedron.normal_list[i], 0f));
                    //隣接との衝突判定関係
                    vd1.SideNormal0 = vd2.SideNormal0 = vd3.SideNormal0 =
                        new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(new Vector4(polyhedron.normal_list[sr_index], 0f));
                    // The five side normals follow the lookup order above: SideNormal0 from sr,
                    // then sa, sa_index2, sa_index3 and sa_index4. Each is stored with w = 0.
                    vd1.SideNormal1 = vd2.SideNormal1 = vd3.SideNormal1 =
                        new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(new Vector4(polyhedron.normal_list[sa_index], 0f));
                    vd1.SideNormal2 = vd2.SideNormal2 = vd3.SideNormal2 =
                        new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(new Vector4(polyhedron.normal_list[sa_index2], 0f));
                    vd1.SideNormal3 = vd2.SideNormal3 = vd3.SideNormal3 =
                        new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(new Vector4(polyhedron.normal_list[sa_index3], 0f));
                    vd1.SideNormal4 = vd2.SideNormal4 = vd3.SideNormal4 =
                        new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(new Vector4(polyhedron.normal_list[sa_index4], 0f));
                    Vector3[] vertexList = polyhedron.vertex_list;
                    // vx0 to vx2 hold the triangle's corners p, g and h, with the x, y and z of r
                    // carried in their w components.
                    vd1.vx0 = vd2.vx0 = vd3.vx0 = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(
                        vertexList[p_index].X, vertexList[p_index].Y, vertexList[p_index].Z, vertexList[r_index].X);
                    vd1.vx1 = vd2.vx1 = vd3.vx1 = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(
                        vertexList[g_index].X, vertexList[g_index].Y, vertexList[g_index].Z, vertexList[r_index].Y);
                    vd1.vx2 = vd2.vx2 = vd3.vx2 = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(
                        vertexList[h_index].X, vertexList[h_index].Y, vertexList[h_index].Z, vertexList[r_index].Z);
                    // vx0n to vx2n hold q, sp (the same vertex as h) and sq, with the x, y and z
                    // of qs carried in their w components.
                    vd1.vx0n = vd2.vx0n = vd3.vx0n = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(
                        vertexList[q_index].X, vertexList[q_index].Y, vertexList[q_index].Z, vertexList[qs_index].X);
                    vd1.vx1n = vd2.vx1n = vd3.vx1n = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(
                        vertexList[sp_index].X, vertexList[sp_index].Y, vertexList[sp_index].Z, vertexList[qs_index].Y);
                    vd1.vx2n = vd2.vx2n = vd3.vx2n = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(
                        vertexList[sq_index].X, vertexList[sq_index].Y, vertexList[sq_index].Z, vertexList[qs_index].Z);
                    // shinshin is 1 on the last fan triangle, where h is r, and shinsin is 1 on
                    // the first, where qs wraps to p. For a quad, (d, a, b) gets (-1, 1) and (d,
                    // b, c) gets (1, -1); a triangle gets (1, 1).
                    int shinshin = r_index == h_index ? 1 : -1;
                    int shinsin = qs_index == p_index ? 1 : -1;
                    // tv.x numbers the corner 0, 1 or 2 within the triangle, since all other
                    // packed fields are the same for the three vertices.
                    vd1.tv = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(0f, shinshin, shinsin, 0f);
                    vd2.tv = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(1f, shinshin, shinsin, 0f);
                    vd3.tv = new Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4(2f, shinshin, shinsin, 0f);
                    //頂点配列に入れる
                    vertexDecls[vertexArrayCounter++] = vd1;
                    vertexDecls[vertexArrayCounter++] = vd2;
                    vertexDecls[vertexArrayCounter++] = vd3;
                }
            }
            return vertexDecls;
        }

        /// <summary>
        /// Releases only this shape's buffers; the static effect and instance index stream are
        /// shared and stay alive.
        /// </summary>
        public void Dispose()
        {
            vb.Dispose();
            ib.Dispose();
        }

        /// <summary>
        /// Returns an axis code: 0 for +X, 1 for -X, 2 for +Y, 3 for -Y, 4 for +Z, 5 for -Z. Ties
        /// go to the later axis, and zero goes to the negative side; (0.6, 0, -0.8) gives 5.
        /// </summary>
        private static int getLongestAxis(Vector3 n)
        {
            if (Math.Abs(n.X) > Math.Abs(n.Y))
            {
                if (Math.Abs(n.X) > Math.Abs(n.Z))
                {
                    return (n.X > 0) ? 0 : 1;
                }
                return (n.Z > 0) ? 4 : 5;
            }
            else
            {
                if (Math.Abs(n.Y) > Math.Abs(n.Z))
                {
                    return (n.Y > 0) ? 2 : 3;
                }
                return (n.Z > 0) ? 4 : 5;
            }
        }
        //共通エフェクト設定
        public static void SetupEffectCommon(bool isDrawShadowMap)
        {
            // Selects the technique whose passes the Draw methods apply by name, so this must run
            // before them.
            effect.CurrentTechnique = effect.Techniques["RenderEdge"];
            // The diffuse colour is fixed to opaque black.
            effect.Parameters["MaterialDiffuseColor"].SetValue(new Vector4(0f, 0f, 0f, 1f));
            effect.Parameters["MaterialSpecularColor"].SetValue(SceneGraph.Instance.SpecularColor);

            effect.Parameters["FogParam"].SetValue(SceneGraph.Instance.FogParam);
            effect.Parameters["FogColor"].SetValue(SceneGraph.Instance.FogColor);
            effect.Parameters["AmbientColor"].SetValue(SceneGraph.Instance.AmbientColor);
            effect.Parameters["DirLightVector"].SetValue(SceneGraph.Instance.DirLightVector);
            effect.Parameters["DirLightColor"].SetValue(SceneGraph.Instance.DirLightColor);
            effect.Parameters["CameraPosition"].SetValue(SceneGraph.Instance.CameraPosition);
            effect.Parameters["ViewProjection"].SetValue(SceneGraph.Instance.ViewProjection);
            effect.Parameters["View"].SetValue(SceneGraph.Instance.View);
            effect.Parameters["PointLightPosition"].SetValue(SceneGraph.Instance.PointLightPosition);
            effect.Parameters["PointLightColor"].SetValue(SceneGraph.Instance.PointLightColor);
            // While the shadow map is drawn, ShadowMapTexture is left as it is, so whatever was
            // set before stays on the effect.
            if (!isDrawShadowMap)
            {
                effect.Parameters["ShadowMapTexture"].SetValue(SceneGraph.Instance.ShadowMapTexture);
            }
            effect.Parameters["ShadowMapTransform"].SetValue(SceneGraph.Instance.ShadowMapTransform);
            effect.Parameters["ShadowMapScale"].SetValue(SceneGraph.Instance.ShadowMapScale);
            effect.Parameters["CausticsTexture"].SetValue(SceneGraph.Instance.CausticsTexture);
            effect.Parameters["SMVZ"].SetValue(SceneGraph.Instance.SMVZ);
            effect.Parameters["BallRadius"].SetValue(SceneGraph.Instance.BallRadius);
            effect.Parameters["BallRFocus"].SetValue(SceneGraph.Instance.BallRFocus);
            effect.Parameters["BallPosition"].SetValue(SceneGraph.Instance.BallPosition);
            effect.Parameters["BallPositionSMV"].SetValue(SceneGraph.Instance.BallPositionSMV);
            effect.Parameters["BallColor"].SetValue(SceneGraph.Instance.BallColor);
            effect.Parameters["BallBrightTexture"].SetValue(SceneGraph.Instance.BallBrightTexture);
        }
        //個別エフェクト設定
        static void SetupEffect(Texture2D texture, float bevel_width, int vertex_count)
        {
            // The bevel switch is sent as the float 1 or 0.
            effect.Parameters["BevelEnable"].SetValue(SceneGraph.Instance.isBevel ? 1f : 0f);
            // EdgeParam carries the bevel width and its reciprocal; a width of 0f, as
            // DrawShadowMap passes, makes the reciprocal positive infinity without an exception.
            effect.Parameters["EdgeParam"].SetValue(new Vector4(bevel_width, 1f / bevel_width, 0f, 0f));
            effect.Parameters["VertexCount"].SetValue(vertex_count);
            // A null texture is replaced by the white texture from Basic2D, so ColorTexture is
            // never set to null.
            effect.Parameters["ColorTexture"].SetValue(null == texture ? Utility.Basic2D.white : texture);
        }
        //通常描画Draw
        public void Draw(ICollection<Matrix> mcs, Texture2D texture, float bevel_width)
        {
            // The pass name depends on the point light flag.
            RenderStateManager.SetRenderState(MyRenderState.SolidCull);
            Draw(mcs, texture, bevel_width, SceneGraph.Instance.PointLightEnable ? "Draw" : "DrawNoPointLight");
        }

        public void DrawShadowMap(ICollection<Matrix> mcs)
        {
            RenderStateManager.SetRenderState(MyRenderState.SolidCull);
            // The shadow map uses the DrawHeight pass, with no texture and no bevel width.
            Draw(mcs, null, 0f, "DrawHeight");
        }

        void Draw(ICollection<Matrix> mcs, Texture2D texture, float bevel_width, string pass)
        {
            // The second stream advances once per instance (frequency 1), so each instance reads
            // the next instance index.
            device.SetVertexBuffers(new VertexBufferBinding(vb), new VertexBufferBinding(instanceIndexBuffer, 0, 1));
            device.Indices = ib;
            // The whole vertex buffer counts as one shape here, padding included when the array
            // constructor built it.
            int vertex_count = vb.VertexCount;
            SetupEffect(texture, bevel_width, vertex_count);
            // One array is reused for all batches; after a partial batch its tail still holds
            // matrices from the previous batch, but only cnt instances are drawn.
            Matrix[] worlds = new Matrix[MaxInstanceCount];
            {//描画
                // Effect parameters reach the device when a pass is applied, so the pass is
                // applied again after each change to Worlds.
                effect.CurrentTechnique.Passes[pass].Apply();
                int cnt = 0;
                foreach (Matrix m in mcs)
                {
                    worlds[cnt] = m;
                    cnt++;
                    if (cnt == MaxInstanceCount)//上限
                    {
                        effect.Parameters["Worlds"].SetValue(worlds);
                        effect.CurrentTechnique.Passes[pass].Apply();
                        // Draws cnt instances of the shape at once.
                        device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, vertex_count / 3, cnt);
                        // Resets the batch count. With 130 matrices and a limit of 58, the batches
                        // have 58, 58 and 14 instances.
                        cnt = 0;
                    }
                }
                // Flushes the final partial batch; when mcs is empty nothing is drawn.
                if (cnt > 0)
                {
                    effect.Parameters["Worlds"].SetValue(worlds);
                    effect.CurrentTechnique.Passes[pass].Apply();
                    device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, vertex_count / 3, cnt);
                }
            }
        }
        //通常描画Draw
        public static void Draw(VertexDecl[] vertexDecls, Matrix mat, Texture2D texture, float bevel_width)
        {
            RenderStateManager.SetRenderState(MyRenderState.SolidCull);
            // The static draw always uses the Draw pass, with no point light check.
            Draw(vertexDecls, mat, texture, bevel_width, "Draw");
        }

        public static void Draw(VertexDecl[] vertexDecls, Matrix mat, Texture2D texture, float bevel_width, string pass)
        {
            // Arrays longer than the shared table get their own sequential index array for this
            // call only.
            short[] indexBuf = StaticIndexBuf;
            if (vertexDecls.Length > StaticIndexBuf.Length)
            {
                indexBuf = new short[vertexDecls.Length];
                for (int i = 0; i < indexBuf.Length; i++)
                    indexBuf[i] = (short)i;
            }
            SetupEffect(texture, bevel_width, vertexDecls.Length);
            // The single world matrix goes in slot 0 of Worlds.
            Matrix[] mArr = new Matrix[1];
            mArr[0] = mat;
            effect.Parameters["Worlds"].SetValue(mArr);
            // The draw runs as a callback to RenderStateManager.DrawFillMode, together with the
            // scene's wireframe flag.
            RenderStateManager.DrawFillMode(()=> {
                effect.CurrentTechnique.Passes[pass].Apply();
                device.DrawUserIndexedPrimitives<VertexDecl>(
                        PrimitiveType.TriangleList,    // プリミティブの種類 
                        vertexDecls,            // 頂点情報配列 
                        0,                      // 頂点情報配列の最初のオフセット 
                        vertexDecls.Length,     // 頂点数 
                        indexBuf,               // インデックス配列 
                        0,                      // インデックス配列の最初のオフセット
                        vertexDecls.Length / 3);  // プリミティブ数 
            }, SceneGraph.Instance.isWireframe);
        }
        /// <summary>
        /// Draws shapes from the slotted buffer; each matrix's M44 must hold the index of the shape
        /// to draw.
        /// </summary>
        public void DrawSet(ICollection<Matrix> mcs, Texture2D texture, float bevel_width)
        {
            RenderStateManager.SetRenderState(MyRenderState.SolidCull);
            DrawShapeSet(mcs, texture, bevel_width, "Draw");
        }

        public void DrawShapeSet(ICollection<Matrix> mcs, Texture2D texture, float bevel_width, string pass)
        {
            // Only vb is bound here; DrawSlots binds both streams again for each instance.
            device.SetVertexBuffer(vb);
            device.Indices = ib;
            int vertex_count = vb.VertexCount;
            SetupEffect(texture, bevel_width, vertex_count);
            // Replaces the VertexCount that SetupEffect set, so the effect gets the slot size
            // instead of the full buffer size.
            effect.Parameters["VertexCount"].SetValue(MaxVertexCount);
            Matrix[] Worlds = new Matrix[MaxInstanceCount];
            
            RenderStateManager.DrawFillMode(()=> {
                effect.CurrentTechnique.Passes[pass].Apply();
                int cnt = 0;
                foreach (Matrix m in mcs)
                {
                    Worlds[cnt] = m;
                    // Converts the shape index in M44 into the slot's first triangle plus one.
                    // With MaxVertexCount = 36 and shape 2: 2 * 36 / 3 + 1 = 25, and the matrix
                    // sent to the effect carries this value in place of 2.
                    Worlds[cnt].M44 = (int)m.M44 * MaxVertexCount / 3 + 1;
                    cnt++;
                    if (cnt == MaxInstanceCount)//上限
                    {
                        effect.Parameters["Worlds"].SetValue(Worlds);
                        effect.CurrentTechnique.Passes[pass].Apply();
                        // Each instance draws a full slot, from the slot's first index; padding
                        // vertices in shorter shapes are default values.
                        DrawSlots(Worlds, cnt);
                        cnt = 0;
                    }
                }
                if (cnt > 0)
                {
                    effect.Parameters["Worlds"].SetValue(Worlds);
                    effect.CurrentTechnique.Passes[pass].Apply();
                    DrawSlots(Worlds, cnt);
                }
            }, SceneGraph.Instance.isWireframe);          
        }

        /// <summary>
        /// Draws one instance per matrix in the batch, each from its own slot.
        /// </summary>
        void DrawSlots(Matrix[] Worlds, int cnt)
        {
            for (int i = 0; i < cnt; i++)
            {
                // Offsetting the instance stream by i makes the single drawn instance read
                // instance index i.
                device.SetVertexBuffers(new VertexBufferBinding(vb), new VertexBufferBinding(instanceIndexBuffer, i, 1));
                // (M44 - 1) * 3 turns the value back into an index offset: (25 - 1) * 3 = 72 = 2 *
                // 36, the start of shape 2's slot.
                device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, ((int)Worlds[i].M44 - 1) * 3, MaxVertexCount / 3, 1);
            }
        }

        public static void SetColor(ref Matrix m, Color c)
        {
            SetColor(ref m, c.ToVector3());
        }

        /// <summary>
        /// The colour is stored in M14, M24 and M34 of the world matrix, so these entries carry
        /// colour and not part of the transform.
        /// </summary>
        public static void SetColor(ref Matrix m, Vector3 vc)
        {
            m.M14 = vc.X;
            m.M24 = vc.Y;
            m.M34 = vc.Z;
        }

        /// <summary>
        /// Built once from Elements, because the vertexDeclaration getter creates a new declaration
        /// on every call.
        /// </summary>
        static VertexDeclaration vd = VertexDecl.vertexDeclaration;

        /// <summary>
        /// A 128-byte vertex. The field order must match the offsets in Elements, or the GPU reads
        /// the wrong data.
        /// </summary>
        public struct VertexDecl : IVertexType
        {

            /// <summary>
            /// 16 bytes at offset 0; the HalfVector4 fields take 8 bytes each, starting at offset
            /// 16.
            /// </summary>
            public Vector4 Position;
            public Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4 vx0;
            public Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4 vx1;
            public Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4 vx2;
            public Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4 vx0n;
            public Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4 vx1n;
            public Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4 vx2n;
            /// <summary>
            /// tv holds the corner number and the first and last fan triangle flags described in
            /// CreateVertexDecl.
            /// </summary>
            public Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4 tv;
            public Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4 Normal;
            public Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4 SideNormal0;
            public Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4 SideNormal1;
            public Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4 SideNormal2;
            public Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4 SideNormal3;
            public Microsoft.Xna.Framework.Graphics.PackedVector.HalfVector4 SideNormal4;
            /// <summary>
            /// The last element, at offset 120; with its 8 bytes the vertex stride comes to 128.
            /// </summary>
            public Vector2 UV;
            public VertexDeclaration VertexDeclaration
            {
                get { return vertexDeclaration; }
            }
            /// <summary>
            /// VertexDeclaration and this property both build a new declaration from Elements on
            /// every call.
            /// </summary>
            public static VertexDeclaration vertexDeclaration
            {
                get
                {
                    // 要素配列から頂点定義を作る。  
                    return new VertexDeclaration(Elements);
                }
            }

            // 頂点要素の配列。IVertexTypeのプロパティを使わなくする時はpublicにしておく
            public static VertexElement[] Elements = new VertexElement[]{
                new VertexElement( 0, VertexElementFormat.Vector4, VertexElementUsage.Position, 0),    
                //座標定義
                new VertexElement( 16, VertexElementFormat.HalfVector4, VertexElementUsage.TextureCoordinate, 0),

                new VertexElement( 24, VertexElementFormat.HalfVector4, VertexElementUsage.TextureCoordinate, 1),

                new VertexElement( 32, VertexElementFormat.HalfVector4, VertexElementUsage.TextureCoordinate, 2),

                new VertexElement( 40, VertexElementFormat.HalfVector4, VertexElementUsage.TextureCoordinate, 3),

                new VertexElement( 48, VertexElementFormat.HalfVector4, VertexElementUsage.TextureCoordinate, 4),

                new VertexElement( 56, VertexElementFormat.HalfVector4, VertexElementUsage.TextureCoordinate, 5),

                new VertexElement( 64, VertexElementFormat.HalfVector4, VertexElementUsage.TextureCoordinate, 6),

                new VertexElement( 72, VertexElementFormat.HalfVector4, VertexElementUsage.Normal, 0),

                new VertexElement( 80, VertexElementFormat.HalfVector4, VertexElementUsage.Normal, 1),

                new VertexElement( 88, VertexElementFormat.HalfVector4, VertexElementUsage.Normal, 2),

                new VertexElement( 96, VertexElementFormat.HalfVector4, VertexElementUsage.Normal, 3),

                new VertexElement( 104, VertexElementFormat.HalfVector4, VertexElementUsage.Normal, 4),

                new VertexElement( 112, VertexElementFormat.HalfVector4, VertexElementUsage.Normal, 5),

                new VertexElement( 120, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 7)    

    };
        }
    }
}
