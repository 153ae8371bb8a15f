/*
 * Holds the placement and material data for each sphere and renders collections of spheres with
 * one shared effect, either as lit colour or into a shadow height map. LoadContent must run once
 * before either draw method, because both use the static vertex buffers it creates. Draw culls
 * against the scene graph's view frustum and skips the ball whose id matches except_id.
 * DrawShadowMap draws every ball with the high-detail buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Utility;
using MySystem;

namespace Selmetro
{
    /// <summary>
    /// 球の形状用のクラス
    /// 描画に必要なパラメーターの集合
    /// </summary>
    public class ShapeBall
    {
        /// <summary>
        /// World matrix for the ball; its translation also becomes the bounding sphere's centre.
        /// </summary>
        public Matrix geometry;
        public Vector4 diffuse;
        public Vector4 specular;
        public Vector4 param;
        public TextureCube cubeTexture;
        public int id;
        public BoundingSphere boundingSphere;

        /// <summary>
        /// Shared by all balls; Draw skips any ball with this id. Balls built with the empty
        /// constructor also have id 0, so they match the default value.
        /// </summary>
        public static int except_id = 0;

        public ShapeBall()
        { }

        public ShapeBall(Matrix geometry,
            Vector4 diffuse, Vector4 specular,
            Vector4 param,
            TextureCube cubeTexture,
            int id,
            float radius)
        {
            this.geometry = geometry;
            this.diffuse = diffuse;
            this.specular = specular;
            this.param = param;
            this.cubeTexture = cubeTexture;
            this.id = id;

            // Transforming the origin by geometry yields the ball's world position. Only this
            // constructor sets the bounding sphere.
            this.boundingSphere = new BoundingSphere(Vector3.Transform(Vector3.Zero, geometry), radius);
        }

        static VertexBuffer vertexBufferSphereHigh, vertexBufferSphereLow;

        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            //色々な所から使われますが、最初に生成した１組の頂点を使いまわすだけです

            //正多面体球を作成する
            vertexBufferSphereHigh = Shape.CreateSphereVertexBuffer(graphicsDevice, 32);
            // Both detail levels come from the same generator, called with 32 and 16; Draw picks
            // one of them by isHigh.
            vertexBufferSphereLow = Shape.CreateSphereVertexBuffer(graphicsDevice, 16);
        }

        static readonly VertexDeclaration vertexDeclarationBall = new VertexDeclaration(
            //法線はシェーダの計算では使わず、本体の座標のみ
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0)
            );

        public static void Draw(ICollection<ShapeBall> balls, bool isHigh)
        {
            //あたり判定
            bool[] visible = new bool[balls.Count];
            {
                int count = 0;
                foreach (var ball in balls)
                {
                    if (ball.id != except_id)
                    {
                        if (SceneGraph.Instance.ViewFrustum.Contains(ball.boundingSphere) != ContainmentType.Disjoint)
                        {
                            // Visibility is kept as one flag per ball; the second loop must go
                            // over the same collection in the same order.
                            visible[count] = true;
                        }
                    }
                    count++;
                }
            }

            // Returns before any render state or effect parameter is changed when every ball is
            // culled or excluded, which includes an empty collection.
            if (Array.IndexOf(visible, true) < 0)
                return;

            GraphicsDevice device = MyGame.Instance.GraphicsDevice;
            Effect effect = Scene.effect;

            RenderStateManager.SetRenderState(MyRenderState.BallRender);

            //球体を描画
            VertexBuffer vb = (isHigh) ? vertexBufferSphereHigh : vertexBufferSphereLow;

            device.SetVertexBuffer(vb);

            effect.CurrentTechnique = effect.Techniques["RenderBall"];
            effect.Parameters["ShadowMapTexture"].SetValue(SceneGraph.Instance.ShadowMapTexture);
            effect.Parameters["ShadowMapTransform"].SetValue(SceneGraph.Instance.ShadowMapTransform);
            effect.Parameters["ShadowMapScale"].SetValue(SceneGraph.Instance.ShadowMapScale);

            effect.CurrentTechnique.Passes["DrawBall"].Apply();

            {
                int count = 0;
                foreach (ShapeBall ball in balls)
                {
                    if (visible[count])
                    {
                        effect.Parameters["World"].SetValue(ball.geometry);
                        // Ambient is a fixed 0.2 gray for every ball; only diffuse, specular,
                        // param and the cube texture vary per ball.
                        effect.Parameters["MaterialAmbientColor"].SetValue(new Vector4(0.2f, 0.2f, 0.2f, 1f));
                        effect.Parameters["MaterialDiffuseColor"].SetValue(ball.diffuse);
                        effect.Parameters["MaterialSpecularColor"].SetValue(ball.specular);
                        effect.Parameters["MaterialParam"].SetValue(ball.param);
                        effect.Parameters["CubeTexture"].SetValue(ball.cubeTexture);

                        // Apply must follow the parameter changes; without it the draw call would
                        // use the previous ball's values.
                        effect.CurrentTechnique.Passes["DrawBall"].Apply();

                        // A triangle strip of N vertices forms N - 2 triangles, so the whole
                        // buffer is drawn as one strip.
                        device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, vb.VertexCount - 2);
                    }
                    count++;
                }
            }
        }


        /// <summary>
        /// Unlike Draw, this has no frustum test, no except_id check and no early return. Balls
        /// outside the camera view still reach the height map, and only the World matrix is set per
        /// ball.
        /// </summary>
        public static void DrawShadowMap(ICollection<ShapeBall> balls)
        {
            GraphicsDevice device = MyGame.Instance.GraphicsDevice;
            Effect effect = Scene.effect;

            RenderStateManager.SetRenderState(MyRenderState.BallRender);

            //球体を描画
            VertexBuffer vb = vertexBufferSphereHigh;

            device.SetVertexBuffer(vb);

            effect.CurrentTechnique = effect.Techniques["RenderBall"];

            effect.CurrentTechnique.Passes["DrawBallHeight"].Apply();

            foreach (ShapeBall ball in balls)
            {
                effect.Parameters["World"].SetValue(ball.geometry);

                effect.CurrentTechnique.Passes["DrawBallHeight"].Apply();

                device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, vb.VertexCount - 2);
            }
        }



    }
}
