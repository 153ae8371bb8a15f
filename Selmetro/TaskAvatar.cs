/*
 * Shows the navigation avatar in a gamepad-controlled viewer. Update reads the pad every frame to
 * orbit and zoom the camera, move the directional light, pause or single-step the animation, cycle
 * animations, and return to the title task on Start. Draw rebuilds the scene graph each frame with
 * one directional light, an ambient color and a camera built from those values, then renders the
 * scene to the back buffer. Instance is created once, so camera and light angles persist between
 * visits, while Initialize resets the frame count, fade and avatar position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MySystem;
using Microsoft.Xna.Framework.Input;
using Utility;
using System.Collections.Generic;

namespace Selmetro
{
    class TaskAvatar : MySystem.Task
    {
        public static readonly TaskAvatar Instance = new TaskAvatar();

        #region SpriteBatch,Scene
        SpriteBatch sb { get { return MyGame.Instance.spriteBatch; } }
        Scene scene { get { return MyGame.Instance.scene; } }
        #endregion

        /// <summary>
        /// Each Tama picks transmissive or reflective material with equal chance.
        /// </summary>
        class Tama : TamaBase
        {
            public Tama(Vector3 position, Vector4 diffuse)
                : base(position, diffuse, Rnd.NextFloat() < 0.5f)
            {
            }
        }
        List<Tama> tamas = new List<Tama>();

        int frame;

        Vector3 avatarPosition;
        Matrix avatarGeometry;

        /// <summary>
        /// pitch and the light angles are in degrees and converted in Draw, whereas yaw is in
        /// radians.
        /// </summary>
        float pitch = -10;
        float yaw = Utility.FMath.PI;
        float distance = 2;
        float targetY = 0.15f;
        float lightPitch = -40;
        float lightYaw = -45;

        bool pause;
        bool mask;

        TaskAvatar()
        {
        }
        public override void LoadContent()
        {
        }
        protected override void Initialize()
        {
            frame = 0;
            MySystem.SceneGraph.Instance.fade = 0;

            avatarPosition = new Vector3(0, 0, 0);

            MyGame.Instance.naviAvatar.ChangeAnimation("Celebrate", false);
            MyGame.Instance.naviAvatar.ChangeExpression(ExpressionSet.Smile);
        }

        protected override void Dispose() // XNAリソース以外の明示的破棄処理
        {
        }

        protected override void Update()
        {
            frame++;
            if (!pause)
            {
                MyGame.Instance.naviAvatar.Update();
            }

            // A fully deflected stick turns yaw by 0.05 radians per frame.
            yaw -= Input.Instance.playerNowPad.ThumbSticks.Left.X * 0.05f;

            // Each press turns by 30 degrees.
            if (Input.Instance.isTrigger(Buttons.DPadLeft)) yaw -= FMath.PI / 6;
            if (Input.Instance.isTrigger(Buttons.DPadRight)) yaw += FMath.PI / 6;

            // A press also triggers the isPress checks below, so pressing Up gives a 15-degree
            // step and also lowers targetY by 0.01 for each frame it is held.
            if (Input.Instance.isTrigger(Buttons.DPadUp)) pitch += 15;
            if (Input.Instance.isTrigger(Buttons.DPadDown)) pitch -= 15;

            pitch -= Input.Instance.playerNowPad.ThumbSticks.Left.Y * 2.0f;

            // The left trigger moves the camera away and the right trigger brings it closer, by at
            // most 0.05 per frame; distance has no limit.
            distance += (Input.Instance.playerNowPad.Triggers.Left - Input.Instance.playerNowPad.Triggers.Right) * 0.05f;

            if (Input.Instance.isPress(Buttons.DPadUp)) targetY -= 0.01f;
            if (Input.Instance.isPress(Buttons.DPadDown)) targetY += 0.01f;

            // The right stick's X drives lightPitch and its Y drives lightYaw.
            lightPitch += Input.Instance.playerNowPad.ThumbSticks.Right.X * 1f;
            lightYaw += Input.Instance.playerNowPad.ThumbSticks.Right.Y * 1f;

            if (Input.Instance.isTrigger(Buttons.A)) pause = !pause;
            // Pauses and advances the avatar by one Update, stepping a single frame.
            if (Input.Instance.isTrigger(Buttons.B)) { pause = true; MyGame.Instance.naviAvatar.Update(); }

            if (Input.Instance.isTrigger(Buttons.Y)) mask = !mask;

            // Moves to the next motion index, wrapping to 0 after the last one.
            if (Input.Instance.isTrigger(Buttons.X)) MyGame.Instance.naviAvatar.ChangeAnimation((MyGame.Instance.naviAvatar.animationIndex + 1) % MyGame.Instance.naviAvatar.motionList.Count, false);

            if (Input.Instance.isTrigger(Buttons.Start)) MySystem.Task.change(TaskTitle.Instance);
        }
        protected override void Draw()
        {
            // Scales the avatar so its height becomes 0.9 box units.
            Matrix scale = Matrix.CreateScale(TaskGame2.boxUnit / MyGame.Instance.naviAvatar.avatarDescription.Height * 0.9f);
            avatarGeometry = scale * Matrix.CreateTranslation(avatarPosition);

            scene.setupSceneGraph();
            // The graph is cleared every frame because Draw rebuilds all of its content.
            SceneGraph.Instance.ClearBall();
            SceneGraph.Instance.ClearPointLight();
            Shape.ClearDraw();

            // The light direction is the up vector rotated by lightPitch about X and then by
            // lightYaw about Y.
            Vector3 dir = Vector3.TransformNormal(new Vector3(0, 1, 0), Matrix.CreateRotationX(lightPitch * FMath.PI / 180.0f) * Matrix.CreateRotationY(lightYaw * FMath.PI / 180.0f));
            SceneGraph.Instance.SetDirLight(dir, new Color(128, 128, 128));
            SceneGraph.Instance.SetAmbient(new Color(80, 80, 80));

            // Places the camera distance units along +Z, tilts it by pitch, turns it by yaw and
            // raises it by targetY, so it orbits the point (0, targetY, 0); with pitch 0, yaw 0
            // and distance 2 it sits at (0, targetY, 2). Inverting this matrix gives the view.
            Matrix cameraWorld = Matrix.CreateTranslation(0, 0, distance) * Matrix.CreateRotationX(pitch * FMath.PI / 180.0f) * Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(0, targetY, 0);
            Matrix view = Matrix.Invert(cameraWorld);

            float fovy = 45;
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(fovy * FMath.PI / 180.0f, MyGame.Instance.aspectRatio, Scene.zNear, Scene.zFar);
            SceneGraph.Instance.SetCamera(view, projection);

            MyGame.Instance.SetRenderTargetBackBuffer();
            scene.Draw(true);
        }

        protected override void PostDraw()
        {
        }
    }
}
