/*
 * Plays a logo intro over a small physics scene: a fixed floor and four balls thrown toward the
 * middle. Initialize starts physics before building the objects, and Dispose releases them before
 * physics is finalized. Update steps the objects and scene and drives the fade. Draw turns the
 * balls into point lights and cube maps, then renders from an orbiting camera, and PostDraw
 * centres the logo texture on top. The intro leaves on A, B or Start after frame 60, or on its own
 * after frame 180, with a 30-frame fade-out before switching to TaskTitle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Utility;
using MySystem;

namespace Selmetro {
    class TaskLogo : Task {
        /// <summary>
        /// Single shared instance; the constructor is private, so no other copy can be made.
        /// </summary>
        public static readonly TaskLogo Instance = new TaskLogo();
        /// <summary>
        /// Counts Update calls since Initialize; exitFrame stays 0 until leaving starts and then
        /// counts the fade-out steps.
        /// </summary>
        int frame;
        int exitFrame;
        Texture2D textureMaker;
        Floor floor;
        /// <summary>
        /// Holds the floor and every ball, and is the list that Draw scans and Dispose empties.
        /// </summary>
        PhysicsObjectManager physicsObjectManager = new PhysicsObjectManager();
        class Tama : TamaBase {
            public Tama(Vector3 position, Vector4 diffuse) : base (position, diffuse, Rnd.NextFloat() < 0.5f){
            }
        }

        class Floor : PhysicsObject {
            public Vector3 extent;

            public Vector3 position { get { return body.Position; } }
            public Matrix orientation { get { return body.Orientation; } }
            public Floor(Vector3 position, Vector3 extent) {
                this.extent = extent;
                body = new JigLibX.Physics.Body();
                collision = new JigLibX.Collision.CollisionSkin(body);

                JigLibX.Collision.MaterialProperties materialProperties = new JigLibX.Collision.MaterialProperties(0.8f, 1.0f, 0.9f);
                // The box's side lengths are twice extent, so the extent (4, 0.1, 4) used in
                // Initialize gives an 8 by 0.2 by 8 slab.
                collision.AddPrimitive(new JigLibX.Geometry.Box(position, Matrix.Identity, this.extent * 2), materialProperties);
                body.CollisionSkin = collision;

                Vector3 com = SetMass(100);

                body.MoveTo(position, Matrix.Identity);
                // The skin is shifted by minus the centre of mass, so the box stays where it was
                // placed relative to the body.
                collision.ApplyLocalTransform(new JigLibX.Math.Transform(-com, Matrix.Identity));

                // The floor has a mass of 100, but it is immovable and has no gravity, so balls
                // land on it without moving it.
                body.Immovable = true;
                body.ApplyGravity = false;
                body.EnableBody();
            }

            public override void Draw() {
                // The mesh is shifted by (1, 1, 1), then scaled by extent, then given the
                // primitive's local transform, the body's orientation and the body's position.
                Matrix delta = Matrix.CreateTranslation(1, 1, 1);
                Matrix geometry =
                    delta * Matrix.CreateScale(this.extent)
                    * collision.GetPrimitiveLocal(0).TransformMatrix
                    * this.body.Orientation
                    * Matrix.CreateTranslation(this.position);
                Color color = new Hsv(0.075f, 0.2f, 0.6f).ToColor();
                Shape.Get("cubeLogo").Add(ShapeType.Normal, geometry, color);
            }
        }

        class Ball : PhysicsObject {
            public Tama tama;
            public float radius { get { return this.tama.radius; } }
            public Vector3 position { get { return body.Position; } }
            public Matrix orientation { get { return body.Orientation; } }

            public BallController ballController { get { return (BallController)controller; } }
            public Ball(Vector3 position, Quaternion quaternion, Vector3 velocity) {
                Color ballColor = new Hsv(Rnd.NextFloat(0f, 1f), 0f, 1f).ToColor();
                Vector4 ballDiffuse = ballColor.ToVector4();

                this.tama = new Tama(position, ballDiffuse);
                tama.reflectance = 0.3f;
                tama.transmissivity = 0.75f;
                tama.SetBall();
                float thickness = 0.13f;
                float refractiveIndex = 1.01f;
                // Draw overwrites this every frame with refractive index 1.77, so the value here,
                // 1/(1.01+0.1) ≈ 0.90, only stands until the first Draw.
                tama.shapeBall.param = new Vector4(tama.reflectance, tama.transmissivity, thickness, 1f / (refractiveIndex + 0.1f));

                body = new JigLibX.Physics.Body();
                collision = new JigLibX.Collision.CollisionSkin(body);
                collision.AddPrimitive(new JigLibX.Geometry.Sphere(Vector3.Zero, radius), new JigLibX.Collision.MaterialProperties(1.0f, 0.8f, 0.525f));
                body.CollisionSkin = collision;
                // The sphere is centred on the origin, and the returned centre of mass is added to
                // the spawn position when the body is moved.
                Vector3 com = SetMass(1.0f);

                body.MoveTo(position + com, Matrix.CreateFromQuaternion(quaternion));

                body.Velocity = velocity;
                body.EnableBody();

                body.CollisionSkin.callbackFn += new JigLibX.Collision.CollisionCallbackFn(CollisionSkin_callbackFn);
                // The controller starts with a zero force, so it does nothing until something sets
                // force.
                controller = new BallController(body);
                controller.EnableController();
            }

            bool CollisionSkin_callbackFn(JigLibX.Collision.CollisionSkin skin0, JigLibX.Collision.CollisionSkin skin1) {
                return true;
            }
            public override void Dispose() {
                tama.Dispose();
                base.Dispose();
            }

            public override bool isRemove() {
                // Once a ball has fallen below y = -1, for example after rolling off the floor, it
                // reports that it can be removed.
                return position.Y < -1f;
            }
            public override void Update() {
                // なにもない
            }

            public override void Draw() {
                TamaBase tama = this.tama;
                float thickness = 0.13f;
                float refractiveIndex = 1.77f;
                tama.shapeBall.diffuse = tama.diffuse;
                // 1/(1.77+0.1) = 1/1.87 ≈ 0.535 goes in the fourth component.
                tama.shapeBall.param = new Vector4(tama.reflectance, tama.transmissivity, thickness, 1f / (refractiveIndex + 0.1f));
                tama.shapeBall.geometry = Matrix.CreateScale(tama.radius) * Matrix.CreateTranslation(position);
                Shape.AddBall(tama.shapeBall);
            }

            // ボールがめりこむのを防ぐ。
            public Matrix getGeometry() {
                // Draws the ball at 97.5% of its radius, so a radius of 0.1 becomes 0.0975;
                // heightFix of 1 leaves Y unscaled.
                float scaleFix = 0.975f;
                float heightFix = 1f; // 実際、これをしたほうが敷き詰まるので。
                return Matrix.CreateScale(scaleFix * this.radius * new Vector3(1, heightFix, 1)) * this.orientation * Matrix.CreateTranslation(this.position);
            }
        }

        // 球体を移動させるコントローラ
        public class BallController : JigLibX.Physics.Controller {
            private JigLibX.Physics.Body body;
            public Vector3 force = Vector3.Zero;

            // コンストラクタ
            public BallController(JigLibX.Physics.Body body) {
                this.body = body;
            }

            // コントローラの更新
            public override void UpdateController(float dt) {
                if (body == null) return; // ボールがまだ存在していない
                if (force != Vector3.Zero) {
                    // The force is applied at the body's own position, so it pushes the ball
                    // without turning it.
                    body.AddWorldForce(force, body.Position);
                    // A sleeping body is woken up; otherwise the force added above would have no
                    // effect.
                    if (!body.IsActive) body.SetActive(); // 動かなくなっていたら動かす
                }
            }
        }

        // フィールド
        SpriteBatch sb { get { return MyGame.Instance.spriteBatch; } }
        Scene scene { get { return MyGame.Instance.scene; } }

        private TaskLogo() {
        }

        // ロード
        public override void LoadContent() {
            this.textureMaker = MyGame.Instance.Content.Load<Texture2D>("texture\\yo1komorigames");
        }

        // 初期化
        protected override void Initialize() {
            this.frame = 0;
            this.exitFrame = 0;
            SceneGraph.Instance.fade = 0;
            // Physics has to exist before the constructors below call EnableBody and
            // EnableController.
            MyGame.Instance.initializePhysics();
            this.physicsObjectManager.Initialize();

            // 床の作成
            this.floor = new Floor(new Vector3(0, -0.1f, 0), new Vector3(4, 0.1f, 4));
            floor.scene = scene;
            physicsObjectManager.physicsObjectList.Add(floor);

            for (var i=0; i<4; i++) {
                Quaternion quaternion = Quaternion.CreateFromYawPitchRoll(Rnd.NextFloatPI(), Rnd.NextFloatPI(), Rnd.NextFloatPI());
                // The four balls get evenly spaced angle values of 0, 16384, 32768 and 49152.
                int angle = 65536*i/4;
                float sin = FMath.Sin(angle);
                float cos = FMath.Cos(angle);
                float r = TaskGame2.boxUnit * 4;
                Vector3 position = new Vector3(r * sin, TaskGame2.boxUnit * Rnd.NextFloat(1.9f, 2.1f), r * cos);
                // The horizontal velocity is the negated position plus up to ±0.5 of jitter, so
                // each ball starts heading roughly back across the centre.
                Vector3 vel = new Vector3(-1 * position.X + Utility.Rnd.NextFloat(-0.5f, 0.5f), 0, -1 * position.Z + Utility.Rnd.NextFloat(-0.5f, 0.5f));
                Ball ball = new Ball(position, quaternion, vel);
                ball.scene = scene;
                physicsObjectManager.physicsObjectList.Add(ball);
            }

        }

        protected override void Dispose() {
            // The objects are disposed and the list cleared before physics is torn down, so no
            // object outlives the physics system.
            foreach (PhysicsObject obj in physicsObjectManager.physicsObjectList)
                obj.Dispose();
            physicsObjectManager.physicsObjectList.Clear();
            MyGame.Instance.finalizePhysics();
        }

        // 更新
        protected override void Update() {
            this.frame++;

            physicsObjectManager.Update();
            scene.Update();

            if (this.exitFrame == 0) {
                // The fade is read off the points (0, -1) and (60, 0) at the current frame.
                SceneGraph.Instance.fade = FMath.LinearGraph(new float[,] { { 0, -1 }, { 60, 0 } }, this.frame);
                if (this.frame > 60) { // 1秒後から
                    if (Input.Instance.isTrigger(Buttons.A) || Input.Instance.isTrigger(Buttons.B) || Input.Instance.isTrigger(Buttons.Start)) {
                        // This only starts the fade-out. If the timeout below fires in the same
                        // frame, exitFrame reaches 2, and the fade-out begins one step further
                        // along.
                        this.exitFrame++;
                    }
                }

                if (this.frame > 60 * 3) { // 3秒後に退場
                    this.exitFrame++;
                }
            } else {
                // 退場フェーズ
                SceneGraph.Instance.fade = -(float)this.exitFrame/30;
                if (++this.exitFrame >= 30) {
                    change(TaskTitle.Instance);
                }
            }
        }

        // 描画
        protected override void Draw() {
            // 床と小球の登録
            List<Tama> tamaList = new List<Tama>();
            foreach (var physicsObject in physicsObjectManager.physicsObjectList) {
                // The type must match exactly, so the floor and any subclass of Ball are left out
                // of the light and cube-map list.
                if (physicsObject.GetType() == typeof(Ball)) {
                    tamaList.Add(((Ball)physicsObject).tama);
                }
            }

            scene.setupSceneGraph();
            // Straight up (0, 1, 0), tilted 40 degrees about the X axis.
            Vector3 dirLightDir = Vector3.TransformNormal(new Vector3(0, 1, 0), Matrix.CreateRotationX(40 * FMath.PI / 180));
            SceneGraph.Instance.SetDirLight(dirLightDir, new Color(128, 128, 128));
            SceneGraph.Instance.SetAmbient(new Color(80, 80, 80));

            scene.drawSceneObject = null;
            SceneGraph.Instance.ClearBall();
            SceneGraph.Instance.ClearPointLight();
            TamaBase.AddPointLight(tamaList.ToArray());
            Shape.ClearDraw();
            this.physicsObjectManager.Draw();

            this.scene.DrawShadowMap(new Vector3(0, 0 * TaskGame2.boxUnit, 0));

            // Clearing the sign bit keeps the index at zero or above even if frame overflows into
            // negative values. The same index is used for both the small and the full cube target
            // arrays.
            int cubeIndex = (frame & 0x7fffffff) % scene.cubeRenderTarget.Length;
            SceneGraph.Instance.SetEnvTexture(scene.cubeRenderTargetSmall[cubeIndex]);

            // Each ball's cube texture is rendered with scene.Draw(false), while the small
            // environment texture set above is bound.
            TamaBase.UpdateCubeTexture(tamaList.ToArray(), 1, delegate () { scene.Draw(false); });

            SceneGraph.Instance.SetEnvTexture(scene.cubeRenderTarget[cubeIndex]);

            // 本当のサーフェスに描く。
            if (true) {
                // Elevation swings 10 degrees either side of -65, and the camera turns around the
                // Y axis at angle frame<<6.
                float elevation = -65.0f + 10 * FMath.Sin(frame<<4);
                float cameraRadius = 2.5f;
                // The camera is pushed 2.5 units out along Z, tilted by elevation and then spun
                // around Y, so it orbits the origin.
                Matrix cameraWorld = Matrix.CreateTranslation(0, 0, cameraRadius) * Matrix.CreateRotationX(elevation * FMath.PI / 180) * Matrix.CreateRotationY(FMath.AngleToRadian(frame<<6));
                // cameraWorld places the camera in the world; inverting it gives the view matrix.
                Matrix cameraView = Matrix.Invert(cameraWorld);

                Matrix cameraProjection = Matrix.CreatePerspectiveFieldOfView(45 * FMath.PI / 180, MyGame.Instance.aspectRatio, Scene.zNear, Scene.zFar);
                SceneGraph.Instance.SetCamera(cameraView, cameraProjection);
            }

            ShapeBall.except_id = -1;
            // After the off-screen passes, the final image goes to the back buffer.
            MyGame.Instance.SetRenderTargetBackBuffer();
            scene.Draw(true);
        }

        protected override void PostDraw() {
            sb.Begin();
            // Integer division centres the logo; a 1280-wide buffer and a 400-wide texture give x
            // = 440.
            sb.Draw(this.textureMaker, new Vector2((MyGame.Instance.backBufferWidth - this.textureMaker.Width) / 2, (MyGame.Instance.backBufferHeight - this.textureMaker.Height) / 2),
                Color.White);
            sb.End();

            sb.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            sb.End();
        }
    }
}
