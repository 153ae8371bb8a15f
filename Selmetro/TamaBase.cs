/*
 * A ball whose material values are passed to a ShapeBall, each ball owning a cube render target
 * that serves as its environment map. The constructor chooses transmissive or reflective material,
 * fills the ShapeBall through SetBall and allocates a 256-square cube target, which Dispose
 * releases. AddPointLight registers up to four balls in SceneGraph, each as a ball and a point
 * light. UpdateCubeTexture re-renders the six faces of some of the balls' cube maps on each call,
 * using the caller's draw delegate with the camera at the ball's center.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MySystem;
using JigLibX.Physics;

namespace Selmetro
{
    class TamaBase
    {
        public const int cubeTextureSize = 256;

        /// <summary>
        /// Shared by all balls; every SetBall call takes the next value.
        /// </summary>
        static int idTop;

        public RenderTargetCube renderTargetCube;

        public Vector3 position;
        public float radius;
        public Vector4 diffuse;
        public float reflectance;
        public float transmissivity;

        public ShapeBall shapeBall;

        static int cubeTextureUpdateCount = 0;

        public TamaBase(Vector3 position, Vector4 diffuse, bool isTrans)
        {
            this.position = position;
            // Half of boxUnit, so the ball's diameter spans one box unit.
            radius = TaskGame2.boxUnit / 2;
            this.diffuse = diffuse;

            shapeBall = new ShapeBall();
            if (isTrans)
            {
                reflectance = 0.175f;
                transmissivity = 0.75f;
            }
            else
            {
                reflectance = 0.7f;
                transmissivity = 0f;
            }

            SetBall();

            renderTargetCube = new RenderTargetCube(MyGame.Instance.GraphicsDevice, cubeTextureSize, false, SurfaceFormat.Color, DepthFormat.Depth24);
            shapeBall.cubeTexture = renderTargetCube;
        }

        public void Dispose()
        {
            renderTargetCube.Dispose();
        }

        public void SetBall()
        {
            shapeBall.diffuse = diffuse;
            shapeBall.specular = new Vector4(1, 1, 1, 40);
            float refractiveIndex = 1.77f;
            float Fb = 0.13f;  //UNITYでの初期値
            shapeBall.param = new Vector4(
                reflectance,
                transmissivity,
                Fb,
                1.0f / (refractiveIndex + 0.1f));

            // Calling SetBall again gives the ball a new id; the mask clears the sign bit, so the
            // id stays non-negative after the counter wraps.
            shapeBall.id = (idTop++) & int.MaxValue;
        }

        static public void AddPointLight(ICollection<TamaBase> tamas)
        {
            int pointLightNum = 0;

            foreach (TamaBase t in tamas)
            {
                ShapeBall shapeBall = t.shapeBall;
                Vector3 color = new Vector3(shapeBall.diffuse.X, shapeBall.diffuse.Y, shapeBall.diffuse.Z);

                // The color is scaled by transmissivity, so opaque balls pass black here, and they
                // pass -1 instead of 0.75.
                SceneGraph.Instance.AddBall(t.position, t.radius, color * t.transmissivity * 2.5f, t.transmissivity == 0 ? -1 : 0.75f, t.transmissivity);

                // Transmissive balls get 0.925 × 0.3 ≈ 0.28 of their color and opaque ones 0.7 ×
                // 0.3 = 0.21.
                SceneGraph.Instance.SetPointLight(pointLightNum, t.position, 1, color * (t.reflectance + t.transmissivity) * 0.3f);

                // The check follows both registrations, so the first four balls in enumeration
                // order are registered and any later balls are not added to the scene at all.
                if (++pointLightNum == 4) break;
            }
        }
        static public void UpdateCubeTexture(ICollection<TamaBase> tamas, int eachFrame, UpdateCubeTextureDraw draw)
        {
            // Point lights stay off while cube faces render and are turned back on at the end.
            SceneGraph.Instance.PointLightEnable = false;

            GraphicsDevice gd = MyGame.Instance.GraphicsDevice;
            // Saved because switching render targets changes the viewport; it is restored after
            // the loop.
            Viewport viewport = gd.Viewport;

            Matrix projection = SceneGraph.CubeMapProjection(Scene.zNear, Scene.zFar);
            Matrix[] lookAt = new Matrix[6];
            for (int i = 0; i < 6; i++)
            {
                lookAt[i] = SceneGraph.CubeMapLookAtMatrix((CubeMapFace)i);
            }

            cubeTextureUpdateCount++;

            int counter = 0;
            foreach (TamaBase t in tamas)
            {
                counter++;
                // A ball is refreshed when (counter + call count) is divisible by eachFrame. With
                // eachFrame 3 on the first call, the second and fifth balls update, so each ball
                // refreshes every third call and the work is spread across calls. eachFrame 1
                // updates every ball each call, and 0 throws DivideByZeroException.
                if (((counter + cubeTextureUpdateCount) & int.MaxValue) % eachFrame == 0)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        gd.SetRenderTarget(t.renderTargetCube, (CubeMapFace)i);
                        // Moving the ball's center to the origin turns the origin-based face
                        // look-at matrices into views from the ball's center.
                        Matrix world = Matrix.CreateTranslation(-t.position);
                        Matrix view = world * lookAt[i];

                        SceneGraph.Instance.SetCamera(view, projection);
                        // Left at the last rendered ball's id after the method returns.
                        ShapeBall.except_id = t.shapeBall.id;

                        draw();
                    }
                }
            }

            gd.SetRenderTarget(null);
            gd.Viewport = viewport;
            SceneGraph.Instance.PointLightEnable = true;
        }
    }
}
