using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MySystem;
using Utility;

namespace Selmetro
{
    /// <summary>
    /// The 3D scene every screen draws through: the environment cube maps of the background, the
    /// default light and fog, the shadow map, and the drawing of the shapes queued in Shape.
    /// </summary>
    public class Scene
    {
        public static float zNear = 0.05f;
        public static float zFar = 100.0f;
        /// <summary>
        /// The ball effect (technique RenderBall), shared by ShapeBall, Arrow and the sky.
        /// </summary>
        public static Effect effect;
        static VertexBuffer vertexBufferSky;

        /// <summary>
        /// Frames of the background's loop; each has a large map for the sky and the main pass
        /// and a small one for the balls' reflections, so InitializeRender runs twice this.
        /// </summary>
        const int CubeCount = 45;
        const int CubeSize = 256;
        const int CubeSizeSmall = 32;
        public RenderTargetCube[] cubeRenderTarget;
        public RenderTargetCube[] cubeRenderTargetSmall;

        /// <summary>
        /// Light-space depth of the shadow casters, looked at from the light with an orthographic
        /// projection ShadowRange metres wide around the given centre.
        /// </summary>
        const int ShadowMapSize = 2048;
        const float ShadowRange = 10.0f;
        const float ShadowDistance = 10.0f;
        public RenderTarget2D renderTargetShadowMap;

        /// <summary>
        /// Drawn after the shapes in every Draw, the balls' cube maps included.
        /// </summary>
        public DrawSceneObject drawSceneObject;

        static readonly Color fogColor = new Color(200, 215, 230);

        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            effect = content.Load<Effect>(@"shader\Ball");
            vertexBufferSky = Shape.CreateSphereVertexBuffer(graphicsDevice, 16);
        }

        public void InitializeStart()
        {
            GraphicsDevice device = MyGame.Instance.GraphicsDevice;
            cubeRenderTarget = new RenderTargetCube[CubeCount];
            cubeRenderTargetSmall = new RenderTargetCube[CubeCount];
            for (int i = 0; i < CubeCount; i++)
            {
                cubeRenderTarget[i] = new RenderTargetCube(device, CubeSize, false, SurfaceFormat.Color, DepthFormat.None);
                cubeRenderTargetSmall[i] = new RenderTargetCube(device, CubeSizeSmall, false, SurfaceFormat.Color, DepthFormat.None);
            }
            renderTargetShadowMap = new RenderTarget2D(device, ShadowMapSize, ShadowMapSize, false, SurfaceFormat.Single, DepthFormat.Depth24);
        }

        /// <summary>
        /// index 0 to CubeCount-1 fills the large maps, the rest the small ones.
        /// </summary>
        public void InitializeRender(int index)
        {
            int i = index % CubeCount;
            RenderTargetCube rt = (index < CubeCount) ? cubeRenderTarget[i] : cubeRenderTargetSmall[i];
            Basic2D.DrawRenderTarget(rt, delegate(Matrix projection, Matrix view)
            {
                BackGround.Draw(view, projection, (float)i / CubeCount);
            });
        }

        public void InitializeEnd()
        {
            SceneGraph.Instance.SetEnvTexture(cubeRenderTarget[0]);
        }

        public void Update()
        {
        }

        /// <summary>
        /// The default light, ambient and fog; screens change what they need after this.
        /// </summary>
        public void setupSceneGraph()
        {
            // From above, in front and to the right of a stage's starting camera, so the top and
            // the two sides of a box that face it get three different shades.
            Vector3 dir = Vector3.TransformNormal(new Vector3(0, 1, 0), Matrix.CreateRotationX(40 * FMath.PI / 180) * Matrix.CreateRotationY(30 * FMath.PI / 180));
            SceneGraph.Instance.SetDirLight(dir, new Color(128, 128, 128));
            SceneGraph.Instance.SetAmbient(new Color(80, 80, 80));
            SceneGraph.Instance.SetFog(10, 60, fogColor);
            SceneGraph.Instance.PointLightEnable = true;
        }

        public void DrawShadowMap()
        {
            DrawShadowMap(Vector3.Zero);
        }

        public void DrawShadowMap(Vector3 center)
        {
            Matrix view = Matrix.CreateLookAt(center + SceneGraph.Instance.DirLightVector * ShadowDistance, center, Vector3.Up);
            Matrix projection = Matrix.CreateOrthographic(ShadowRange, ShadowRange, 0, ShadowDistance * 2);
            SceneGraph.Instance.SetShadowMapTexture(renderTargetShadowMap, view, projection);
            SceneGraph.Instance.SetCamera(view, projection);
            effect.Parameters["ViewProjection"].SetValue(view * projection);
            effect.Parameters["ShadowMapTransform"].SetValue(view * projection);

            Basic2D.DrawRenderTarget(renderTargetShadowMap, delegate()
            {
                MyGame.Instance.GraphicsDevice.Clear(Color.White);
                Shape.DrawShadowMap();
            });
        }

        /// <summary>
        /// Draws into the bound target: the sky from SceneGraph's environment map, the queued
        /// shapes in high or low detail, then drawSceneObject.
        /// </summary>
        public void Draw(bool isHigh)
        {
            GraphicsDevice device = MyGame.Instance.GraphicsDevice;
            SceneGraph sg = SceneGraph.Instance;
            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, fogColor, 1, 0);

            effect.CurrentTechnique = effect.Techniques["RenderBall"];
            effect.Parameters["ViewProjection"].SetValue(sg.ViewProjection);
            effect.Parameters["CameraPosition"].SetValue(sg.CameraPosition);
            effect.Parameters["AmbientColor"].SetValue(sg.AmbientColor);
            effect.Parameters["DirLightVector"].SetValue(sg.DirLightVector);
            effect.Parameters["DirLightColor"].SetValue(sg.DirLightColor);
            effect.Parameters["FogParam"].SetValue(sg.FogParam);
            effect.Parameters["FogColor"].SetValue(sg.FogColor);
            effect.Parameters["PointLightPosition"].SetValue(sg.PointLightPosition);
            effect.Parameters["PointLightColor"].SetValue(sg.PointLightColor);

            if (sg.EnvTexture != null)
            {
                // A sphere round the camera, inside the far plane, drawn with no depth so
                // everything after it lies in front.
                RenderStateManager.SetRenderState(MyRenderState.Opaque);
                device.SetVertexBuffer(vertexBufferSky);
                effect.Parameters["World"].SetValue(Matrix.CreateScale(zFar * 0.5f) * Matrix.CreateTranslation(sg.CameraPosition));
                effect.Parameters["CubeTexture"].SetValue(sg.EnvTexture);
                effect.CurrentTechnique.Passes["DrawSky"].Apply();
                device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, vertexBufferSky.VertexCount - 2);
            }

            if (isHigh)
                Shape.DrawHigh();
            else
                Shape.DrawLow();

            if (drawSceneObject != null)
                drawSceneObject();
        }
    }
}
