using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MySystem;
using Utility;

namespace Selmetro
{
    /// <summary>
    /// What Scene's environment cube maps show: a box round the viewer with a sky gradient on its
    /// four sides, soft light bands across them, and plain top and bottom faces.
    /// </summary>
    public class BackGround
    {
        /// <summary>
        /// Light bands per side. One loop of the background turns the box by a quarter turn, which
        /// brings its four like sides onto each other, so the last frame leads back to the first.
        /// </summary>
        const int BandCount = 4;
        static VertexBuffer vertexBuffer;
        static Texture2D textureSide, textureTop, textureBottom;

        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            vertexBuffer = Shape.CreateCubeVertexBuffer(graphicsDevice);

            Vector3 top = new Vector3(0.25f, 0.45f, 0.80f);
            Vector3 horizon = new Vector3(0.80f, 0.86f, 0.92f);
            Vector3 bottom = new Vector3(0.30f, 0.32f, 0.38f);
            // V runs from 0 at the top edge of a side to 1 at its bottom edge; the horizon is at
            // the middle.
            int width = 64, height = 128;
            Color[] side = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                float v = (y + 0.5f) / height;
                Vector3 sky = (v < 0.5f)
                    ? Vector3.Lerp(top, horizon, (float)Math.Pow(v * 2, 2))
                    : Vector3.Lerp(horizon, bottom, (float)Math.Sqrt(v * 2 - 1));
                for (int x = 0; x < width; x++)
                {
                    // cos(2*pi*n*u) has the same value at both edges of a side, so the bands join
                    // up at the box's corners.
                    float band = (float)Math.Cos(2 * Math.PI * BandCount * (x + 0.5f) / width);
                    side[y * width + x] = new Color(sky * (1 + 0.08f * band * (1 - v)));
                }
            }
            textureSide = new Texture2D(graphicsDevice, width, height);
            textureSide.SetData(side);
            textureTop = new Texture2D(graphicsDevice, 1, 1);
            textureTop.SetData(new Color[] { side[0] });
            textureBottom = new Texture2D(graphicsDevice, 1, 1);
            textureBottom.SetData(new Color[] { side[side.Length - 1] });
        }

        /// <summary>
        /// phase 0 to 1 is the place in the loop.
        /// </summary>
        public static void Draw(Matrix view, Matrix projection, float phase)
        {
            GraphicsDevice device = MyGame.Instance.GraphicsDevice;
            Effect effect = Scene.effect;
            RenderStateManager.SetRenderState(MyRenderState.Opaque);
            device.SetVertexBuffer(vertexBuffer);

            effect.CurrentTechnique = effect.Techniques["RenderBall"];
            effect.Parameters["World"].SetValue(Matrix.CreateScale(10) * Matrix.CreateRotationY(phase * FMath.PI / 2));
            effect.Parameters["ViewProjection"].SetValue(view * projection);
            effect.Parameters["MaterialDiffuseColor"].SetValue(Vector4.One);

            // CreateCubeVertexBuffer's faces are two triangles each: four sides, then the top
            // (y = +1), then the bottom.
            DrawFaces(textureSide, 0, 8);
            DrawFaces(textureTop, 24, 2);
            DrawFaces(textureBottom, 30, 2);
        }

        static void DrawFaces(Texture2D texture, int startVertex, int primitiveCount)
        {
            Scene.effect.Parameters["ColorTexture"].SetValue(texture);
            Scene.effect.CurrentTechnique.Passes["DrawTex"].Apply();
            MyGame.Instance.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, startVertex, primitiveCount);
        }
    }
}
