// Stand-in for the avatar renderer of Xbox LIVE's Microsoft.Xna.Framework.GamerServices (the
// avatar service). The real avatar models are not rebuilt: this draws a plain figure of boxes,
// as tall as the description says, with its feet at the world origin and its face toward -Z,
// moved as a whole by the pose's root bone (bone 0).
// The face shows the expression's eyes, eyebrows and mouth.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Draws the pose as scaled boxes lit by one directional light, using a BasicEffect that is
    /// created on the first Draw and a unit cube that is built once for every instance, with all
    /// sizes given in multiples of the description's height. Only bone 0 of the pose is read in
    /// this stub, so limbs and head never move against each other, unlike the real renderer, which
    /// skins its avatar model with the whole bone list.
    /// </summary>
    public class AvatarRenderer : IDisposable
    {
        static readonly VertexPositionNormalTexture[] cubeVertices = new VertexPositionNormalTexture[24];
        static readonly short[] cubeIndices = new short[36];

        /// <summary>
        /// A cube from -0.5 to 0.5, four vertices and two triangles a face.
        /// </summary>
        static AvatarRenderer()
        {
            Vector3[] normals = { Vector3.Right, Vector3.Left, Vector3.Up, Vector3.Down, Vector3.Backward, Vector3.Forward };
            for (int f = 0; f < 6; f++)
            {
                Vector3 n = normals[f];
                Vector3 u = new Vector3(n.Y, n.Z, n.X);
                Vector3 v = Vector3.Cross(n, u);
                for (int i = 0; i < 4; i++)
                {
                    Vector3 p = (n + u * ((i & 1) * 2 - 1) + v * ((i >> 1) * 2 - 1)) * 0.5f;
                    cubeVertices[f * 4 + i] = new VertexPositionNormalTexture(p, n, Vector2.Zero);
                }
                short[] quad = { 0, 1, 2, 2, 1, 3 };
                for (int i = 0; i < 6; i++)
                    cubeIndices[f * 6 + i] = (short)(f * 4 + quad[i]);
            }
        }

        readonly GraphicsDevice device;
        readonly AvatarDescription description;
        BasicEffect effect;
        Matrix world;

        public AvatarRenderer(AvatarDescription description, GraphicsDevice device)
        {
            this.description = description;
            this.device = device;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        /// <summary>
        /// The direction the light shines in.
        /// </summary>
        public Vector3 LightDirection { get; set; }
        public Vector3 LightColor { get; set; }

        /// <summary>
        /// Draws with its own states and puts the device's states back afterwards.
        /// </summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            world = bones[0] * World;
            if (effect == null)
            {
                effect = new BasicEffect(device);
                effect.LightingEnabled = true;
                effect.DirectionalLight0.Enabled = true;
            }
            effect.View = View;
            effect.Projection = Projection;
            effect.AmbientLightColor = AmbientLightColor;
            effect.DirectionalLight0.Direction = LightDirection;
            effect.DirectionalLight0.DiffuseColor = LightColor;

            BlendState blend = device.BlendState;
            DepthStencilState depth = device.DepthStencilState;
            RasterizerState rasterizer = device.RasterizerState;
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullNone;

            // Sizes and centres in heights; x is the avatar's left, the face is at z = -0.1.
            float h = description.Height;
            Color dark = new Color(30, 30, 30);
            DrawBox(new Vector3(0.09f, 0.45f, 0.1f), new Vector3(-0.06f, 0.225f, 0), description.TrousersColor, h);
            DrawBox(new Vector3(0.09f, 0.45f, 0.1f), new Vector3(0.06f, 0.225f, 0), description.TrousersColor, h);
            DrawBox(new Vector3(0.26f, 0.33f, 0.14f), new Vector3(0, 0.615f, 0), description.ShirtColor, h);
            DrawBox(new Vector3(0.06f, 0.3f, 0.07f), new Vector3(-0.17f, 0.62f, 0), description.ShirtColor, h);
            DrawBox(new Vector3(0.06f, 0.3f, 0.07f), new Vector3(0.17f, 0.62f, 0), description.ShirtColor, h);
            DrawBox(new Vector3(0.2f, 0.18f, 0.2f), new Vector3(0, 0.87f, 0), description.SkinColor, h);
            DrawBox(new Vector3(0.21f, 0.05f, 0.21f), new Vector3(0, 0.975f, 0), description.HairColor, h);

            DrawEye(expression.LeftEye, -0.045f, dark, h);
            DrawEye(expression.RightEye, 0.045f, dark, h);
            DrawEyebrow(expression.LeftEyebrow, -0.045f, description.HairColor, h);
            DrawEyebrow(expression.RightEyebrow, 0.045f, description.HairColor, h);
            Vector2 mouth = MouthSize(expression.Mouth);
            DrawBox(new Vector3(mouth.X, mouth.Y, 0.01f), new Vector3(0, 0.82f, -0.1f), new Color(150, 40, 40), h);

            device.BlendState = blend;
            device.DepthStencilState = depth;
            device.RasterizerState = rasterizer;
        }

        void DrawEye(AvatarEye eye, float x, Color color, float h)
        {
            float height = eye == AvatarEye.Sleeping || eye == AvatarEye.Happy || eye == AvatarEye.Laughing ? 0.008f :
                eye == AvatarEye.Shocked ? 0.045f : 0.03f;
            Vector3 look = eye == AvatarEye.LookLeft ? new Vector3(-0.012f, 0, 0) : eye == AvatarEye.LookRight ? new Vector3(0.012f, 0, 0) :
                eye == AvatarEye.LookUp ? new Vector3(0, 0.01f, 0) : eye == AvatarEye.LookDown ? new Vector3(0, -0.01f, 0) : Vector3.Zero;
            DrawBox(new Vector3(0.025f, height, 0.01f), new Vector3(x, 0.885f, -0.1f) + look, color, h);
        }

        /// <summary>
        /// Sad eyebrows rise toward the middle, angry ones fall toward it.
        /// </summary>
        void DrawEyebrow(AvatarEyebrow eyebrow, float x, Color color, float h)
        {
            float tilt = eyebrow == AvatarEyebrow.Sad ? 0.4f : eyebrow == AvatarEyebrow.Angry ? -0.4f : eyebrow == AvatarEyebrow.Confused ? 0.2f : 0;
            float y = eyebrow == AvatarEyebrow.Raised ? 0.93f : 0.915f;
            effect.World = Matrix.CreateScale(0.04f * h, 0.008f * h, 0.01f * h) * Matrix.CreateRotationZ(x < 0 ? -tilt : tilt) *
                Matrix.CreateTranslation(new Vector3(x, y, -0.1f) * h) * world;
            DrawCube(color);
        }

        static Vector2 MouthSize(AvatarMouth mouth)
        {
            switch (mouth)
            {
                case AvatarMouth.Happy: return new Vector2(0.07f, 0.012f);
                case AvatarMouth.Laughing: return new Vector2(0.07f, 0.035f);
                case AvatarMouth.Shocked: return new Vector2(0.03f, 0.04f);
                case AvatarMouth.Sad: return new Vector2(0.04f, 0.008f);
                case AvatarMouth.Chew: return new Vector2(0.03f, 0.02f);
                case AvatarMouth.PhoneticAi: return new Vector2(0.05f, 0.03f);
                case AvatarMouth.PhoneticO: return new Vector2(0.03f, 0.03f);
                case AvatarMouth.PhoneticEe: return new Vector2(0.06f, 0.015f);
                default: return new Vector2(0.05f, 0.008f);
            }
        }

        void DrawBox(Vector3 size, Vector3 center, Color color, float h)
        {
            effect.World = Matrix.CreateScale(size * h) * Matrix.CreateTranslation(center * h) * world;
            DrawCube(color);
        }

        void DrawCube(Color color)
        {
            effect.DiffuseColor = color.ToVector3();
            effect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, cubeVertices, 0, 24, cubeIndices, 0, 12);
        }

        public void Dispose()
        {
            if (effect != null) effect.Dispose();
        }
    }
}
