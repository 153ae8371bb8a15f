using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MySystem;

namespace Selmetro
{
    /// <summary>
    /// The 3D scene every screen draws through.
    /// </summary>
    public class Scene
    {
        public static float zNear = 0.1f;
        public static float zFar = 100.0f;
        public static Effect effect;

        public RenderTargetCube[] cubeRenderTarget;
        public RenderTargetCube[] cubeRenderTargetSmall;
        public RenderTarget2D renderTargetShadowMap;
        public DrawSceneObject drawSceneObject;

        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            effect = content.Load<Effect>(@"shader\Ball");
        }

        public void InitializeStart() { throw new NotImplementedException(); }
        public void InitializeRender(int index) { throw new NotImplementedException(); }
        public void InitializeEnd() { throw new NotImplementedException(); }
        public void setupSceneGraph() { throw new NotImplementedException(); }
        public void DrawShadowMap() { throw new NotImplementedException(); }
        public void DrawShadowMap(Vector3 center) { throw new NotImplementedException(); }
        public void Draw(bool isHigh) { throw new NotImplementedException(); }
        public void Update() { throw new NotImplementedException(); }
    }
}
