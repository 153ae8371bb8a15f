/*
 * Holds the scene's physics objects, steps them each frame and disposes of those that ask to be
 * removed. It copies up to four balls into the shared scene graph as ball shapes and point lights,
 * draws every object, and renders a cube map per ball from its position. Initialize must run
 * before any other method, because the list is only created there.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Physics;
using JigLibX.Collision;
using JigLibX.Math;
using MySystem;


namespace Selmetro
{
    public class PhysicsObjectManager
    {
        public List<PhysicsObject> physicsObjectList;
        int updateCount;
        int cubeTextureUpdateCount;

        //-----------------------------------------------

        public List<Ball> getBallList()
        {
            List<Ball> list = new List<Ball>();
            foreach (PhysicsObject obj in physicsObjectList)
            {
                // The type must match exactly, so subclasses of Ball are not included.
                if (obj.GetType() == typeof(Ball))
                {
                    list.Add((Ball)obj);
                }
            }
            return list;
        }

        public void Initialize()
        {
            physicsObjectList = new List<PhysicsObject>();
            updateCount = 0;
        }
        public void Update()
        {
            updateCount++;
            // Removals are collected first and applied after the loop, because removing from a
            // list while a foreach walks it throws InvalidOperationException.
            List<PhysicsObject> removeList = new List<PhysicsObject>();
            int activeCount = 0;
            foreach (PhysicsObject obj in physicsObjectList)
            {
                obj.Update();
                if (obj.body.IsActive)
                {
                    activeCount++;
                }
                if (obj.isRemove())
                {
                    removeList.Add(obj);
                }
            }

            foreach (PhysicsObject obj in removeList)
            {
                // Each object is disposed before it leaves the list.
                obj.Dispose();
                physicsObjectList.Remove(obj);
            }
        }

        public void setupSceneGraph()
        {
            MySystem.SceneGraph.Instance.ClearBall();
            MySystem.SceneGraph.Instance.ClearPointLight();
            int pointLightNum = 0;
            foreach (PhysicsObject physicsObject in physicsObjectList)
            {
                if (physicsObject.GetType() == typeof(Ball))
                {
                    Ball ball = (Ball)physicsObject;
                    // A ball with transmissivity 0 gets alpha -1, and any other ball gets 0.75.
                    // The color is scaled by transmissivity / 0.4, so at 0.4 the diffuse color
                    // passes unchanged and at 0.2 it is halved.
                    float alpha = ball.transmissivity == 0f ? -1f : 0.75f;
                    MySystem.SceneGraph.Instance.AddBall(ball.position, ball.radius, ball.diffuseColor.ToVector3() * ball.transmissivity * (1.0f / 0.4f),
                        alpha,
                        ball.transmissivity);
                    // The light color is diffuse × (reflectance + transmissivity) × 0.3, so 0.5 +
                    // 0.5 gives 30% of the diffuse color.
                    MySystem.SceneGraph.Instance.SetPointLight(pointLightNum, ball.position, 1.0f, ball.diffuseColor.ToVector3() * (ball.reflectance + ball.transmissivity) * 0.3f);
                    pointLightNum++;
                    // Only the first four balls, in list order, fill light slots 0 to 3. Later
                    // balls get neither a ball entry nor a light.
                    if (pointLightNum == 4)
                    {
                        break;
                    }
                }

            }
        }

        public void Draw()
        {
            foreach (PhysicsObject physicsObject in physicsObjectList)
            {
                physicsObject.Draw();
            }
        }

        public void updateCubeTexture(Scene scene)
        {
            cubeTextureUpdateCount++;

            GraphicsDevice graphicsDevice = MyGame.Instance.GraphicsDevice;
            Viewport viewport = graphicsDevice.Viewport;

            // One projection and six face orientations are built once and shared by every ball.
            Matrix proj = MySystem.SceneGraph.CubeMapProjection(Scene.zNear, Scene.zFar);
            Matrix[] lookAt = new Matrix[6];
            for (int i = 0; i < 6; i++)
            {
                lookAt[i] = MySystem.SceneGraph.CubeMapLookAtMatrix((CubeMapFace)i);
            }

            int ballCount = 0;
            foreach (PhysicsObject physicsObject in physicsObjectList)
            {
                if (physicsObject.GetType() == typeof(Ball))
                {
                    Ball ball = (Ball)physicsObject;
                    for (int i = 0; i < 6; i++)
                    {
                        graphicsDevice.SetRenderTarget(ball.renderTargetCube, (CubeMapFace)i);
                        // Translating by the negated position puts the ball's center at the origin
                        // before the face orientation is applied.
                        Matrix view = Matrix.CreateTranslation(-ball.position) * lookAt[i];
                        MySystem.SceneGraph.Instance.SetCamera(view, proj);
                        // This is a static field, so it is shared by all ShapeBall instances and
                        // keeps the last ball's id after the loop.
                        ShapeBall.except_id = ball.id;
                        scene.Draw(false);
                    }
                    ballCount++;
                }
            }

            // Rendering goes back to the back buffer, and the saved viewport is put back.
            graphicsDevice.SetRenderTarget(null);
            graphicsDevice.Viewport = viewport;
        }

    }
}
