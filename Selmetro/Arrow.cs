/*
 * Draws textured strips used as arrows, hand icons and markers in the 3D scene, all through the
 * shared Scene.effect. LoadContent must run first. It builds three static vertex buffers (a flat
 * plate and two curved strips) and loads four textures. Draw chooses the buffer and texture from
 * an ArrowType, sets the world matrix and color, then applies a pass. DrawSpark draws a batch of
 * marker plates in the same way, reading each plate's color from the fourth column of its matrix.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MySystem;

namespace Selmetro
{
    public class Arrow
    {
        static VertexDeclaration vertexDeclaration = VertexPositionTexture.VertexDeclaration;
        /// <summary>
        /// These buffers are shared by every arrow and created once in LoadContent.
        /// </summary>
        private static VertexBuffer vertexBufferPlate;
        private static VertexBuffer vertexBufferQuarterArc;
        private static VertexBuffer vertexBufferHalfArc;
        static Texture2D textureArrow;
        static Texture2D textureHands;
        static Texture2D textureHandsGray;
        static Texture2D textureMarker;

        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            VertexPositionTexture[] plateVertices = new VertexPositionTexture[4];
            // Builds a 2×2 plate on the XZ plane from (-1,0,-1) to (1,0,1) in row order, so the
            // four vertices form two triangles as a strip.
            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < 2; i++)
                {
                    plateVertices[j * 2 + i].Position = new Vector3(i * 2 - 1, 0, j * 2 - 1);
                    plateVertices[j * 2 + i].TextureCoordinate = new Vector2(i, j);
                }
            }

            vertexBufferPlate = new VertexBuffer(graphicsDevice, typeof(VertexPositionTexture), plateVertices.Length, BufferUsage.WriteOnly);
            vertexBufferPlate.SetData(plateVertices);

            // Rotating (x,1,0) about X from 0 to 90° and then shifting by (0,-1,-1) gives a
            // unit-radius bend from (x,0,-1) down to (x,-1,0). That makes 9 rows, 18 vertices and
            // 16 strip triangles.
            int div = 8;
            VertexPositionTexture[] quarterArcVertices = new VertexPositionTexture[2 * (div + 1)];
            for (int j = 0; j <= div; j++)
            {
                float rot = (float)j / div;
                Matrix mat = Matrix.CreateRotationX(rot * Utility.FMath.PI / 2);
                for (int i = 0; i < 2; i++)
                {
                    Vector3 position = new Vector3(i * 2 - 1, 1, 0);
                    quarterArcVertices[j * 2 + i].Position = Vector3.Transform(position, mat) + new Vector3(0, -1, -1);
                    quarterArcVertices[j * 2 + i].TextureCoordinate = new Vector2(i, rot);
                }
            }

            vertexBufferQuarterArc = new VertexBuffer(graphicsDevice, typeof(VertexPositionTexture), quarterArcVertices.Length, BufferUsage.WriteOnly);
            vertexBufferQuarterArc.SetData(quarterArcVertices);

            // Rotating (x,1,-1) and shifting by (0,-1,0) gives an arc of radius √2 that runs from
            // (x,0,-1) up to about y = 0.414 at z = 0 and back down to (x,0,1).
            div = 8;
            VertexPositionTexture[] halfArcVertices = new VertexPositionTexture[2 * (div + 1)];
            for (int j = 0; j <= div; j++)
            {
                float rot = (float)j / div;
                Matrix mat = Matrix.CreateRotationX(rot * Utility.FMath.PI / 2);
                for (int i = 0; i < 2; i++)
                {
                    Vector3 position = new Vector3(i * 2 - 1, 1, -1);
                    halfArcVertices[j * 2 + i].Position = Vector3.Transform(position, mat) + new Vector3(0, -1, 0);
                    halfArcVertices[j * 2 + i].TextureCoordinate = new Vector2(i, rot);
                }
            }

            vertexBufferHalfArc = new VertexBuffer(graphicsDevice, typeof(VertexPositionTexture), halfArcVertices.Length, BufferUsage.WriteOnly);
            vertexBufferHalfArc.SetData(halfArcVertices);

            // The textures are loaded through MyGame.Instance.Content, not the content parameter.
            textureArrow = MyGame.Instance.Content.Load<Texture2D>("texture\\arrow");
            textureHands = MyGame.Instance.Content.Load<Texture2D>("texture\\hands");
            textureHandsGray = MyGame.Instance.Content.Load<Texture2D>("texture\\handsGray");
            textureMarker = MyGame.Instance.Content.Load<Texture2D>("texture\\marker");
        }

        public static void Draw(Matrix geometry, Vector4 color, ArrowType arrowType)
        {
            // ArrowType.None draws nothing and leaves render state and effect parameters as they
            // were.
            if (arrowType == ArrowType.None)
                return;
            var device = MyGame.Instance.GraphicsDevice;
            Effect effect = Scene.effect;
            Utility.RenderStateManager.SetRenderState(Utility.MyRenderState.Arrow);
            // The plate is the default. Only BendArrow and Jump switch to the curved strips.
            VertexBuffer vb = vertexBufferPlate;
            if (arrowType == ArrowType.BendArrow)
                vb = vertexBufferQuarterArc;
            if (arrowType == ArrowType.Jump)
                vb = vertexBufferHalfArc;
            device.SetVertexBuffer(vb);

            // Parameters are set before Apply because Apply commits the current values to the
            // device.
            effect.CurrentTechnique = effect.Techniques["RenderBall"];
            effect.Parameters["World"].SetValue(geometry);
            effect.Parameters["MaterialDiffuseColor"].SetValue(color);

            Texture2D tex = textureArrow;
            if (arrowType == ArrowType.Hands)
                tex = textureHands;
            if (arrowType == ArrowType.HandsGray)
                tex = textureHandsGray;
            if (arrowType == ArrowType.Marker)
                tex = textureMarker;
            effect.Parameters["ColorTexture"].SetValue(tex);

            effect.Parameters["ViewProjection"].SetValue(SceneGraph.Instance.ViewProjection);
            // Markers use the DrawSpark pass, which also reads View and Projection; every other
            // type uses DrawTex.
            if (arrowType == ArrowType.Marker)
            {
                effect.Parameters["View"].SetValue(SceneGraph.Instance.View);
                effect.Parameters["Projection"].SetValue(SceneGraph.Instance.Projection);
                effect.CurrentTechnique.Passes["DrawSpark"].Apply();
            }
            else
            {
                effect.CurrentTechnique.Passes["DrawTex"].Apply();
            }
            // A strip of n vertices holds n - 2 triangles: 2 for the plate and 16 for each arc.
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, vb.VertexCount - 2);
        }

        /// <summary>
        /// With an empty list, the render state and shared parameters are still set but nothing is
        /// drawn.
        /// </summary>
        public static void DrawSpark(List<Matrix> geometry)
        {
            var device = MyGame.Instance.GraphicsDevice;
            Effect effect = Scene.effect;
            Utility.RenderStateManager.SetRenderState(Utility.MyRenderState.Arrow);
            VertexBuffer vb = vertexBufferPlate;
            device.SetVertexBuffer(vb);

            effect.Parameters["ColorTexture"].SetValue(textureMarker);
            effect.Parameters["ViewProjection"].SetValue(SceneGraph.Instance.ViewProjection);
            effect.CurrentTechnique = effect.Techniques["RenderBall"];
            effect.Parameters["View"].SetValue(SceneGraph.Instance.View);
            effect.Parameters["Projection"].SetValue(SceneGraph.Instance.Projection);

            foreach (var setGeom in geometry)
            {
                // Each matrix carries its RGBA color in M14, M24, M34 and M44. For example, (1,
                // 0.5, 0, 0.8) becomes the diffuse color.
                effect.Parameters["MaterialDiffuseColor"].SetValue(new Vector4(setGeom.M14, setGeom.M24, setGeom.M34, setGeom.M44));
                Matrix geom = setGeom;
                // That column is reset to (0,0,0,1) so the matrix is an ordinary affine world
                // transform again.
                geom.M14 = geom.M24 = geom.M34 = 0;
                geom.M44 = 1;
                effect.Parameters["World"].SetValue(geom);
                effect.CurrentTechnique.Passes["DrawSpark"].Apply();
                device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, vb.VertexCount - 2);
            }
        }
    }
}
