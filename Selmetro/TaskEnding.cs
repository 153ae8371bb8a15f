/*
 * Runs an ending scene: the player's avatar celebrates on a tiled floor while four balls circle
 * and bounce around it, confetti falls and settles, spark bursts appear and two captions fade in.
 * Initialize builds the balls and resets counters and lists. Update advances all motion once per
 * frame and rebuilds the confetti vertex array. Draw renders the shadow map, the balls' cube
 * textures and the main pass, and PostDraw overlays the captions. UpdatePapers and DrawPapers
 * share papers_vt and the isPapersDraw flag, so vertices are rebuilt only after a draw has used
 * them. The scene fades in, and after 1800 frames or a Start press it fades out over 30 frames and
 * switches to the title task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using MySystem;

using Utility;
namespace Selmetro {
    class TaskEnding : Task {
        /// <summary>
        /// The single shared instance; the private constructor stops other code from creating
        /// another.
        /// </summary>
        public static readonly TaskEnding Instance = new TaskEnding();
        private TaskEnding() {
        }
        public override void LoadContent() {
            textureCongratulations = MyGame.Instance.Content.Load<Texture2D>(@"texture/congratulations");
            textureThankyou = MyGame.Instance.Content.Load<Texture2D>(@"texture/thankyou");
            effect = MyGame.Instance.Content.Load<Effect>(@"shader/Paper");
        }
        const int ENDING_TIME = 60;
        /// <summary>
        /// The four balls sit at quarter turns (2π·i/4) on a circle of radius boxUnit*2 at height
        /// boxUnit/2, each with a random pale hue (saturation 0.2). isAllClear is read here, so it
        /// must be set before this runs: it picks glassy balls (reflectance 0.15, transmissivity
        /// 0.75) over mirror-like ones (0.7, 0).
        /// </summary>
        protected override void Initialize() {
            frame = 0;
            exitFrame = 0;
            SceneGraph.Instance.fade = 0.0f;
            avatar = TaskGame2.Instance.GetPlayerAvatar();
            avatarPosition = new Vector3(0, 0, 0);
            avatar.ChangeAnimation("Celebrate", false);
            avatar.ChangeExpression(ExpressionSet.Smile);
            avatar.step = 0;
            joyCount = 0;

            for (int i = 0; i < 4; i++) {
                Vector4 col = new Hsv(Rnd.NextFloat(0f, 1f), 0.2f, 1f).ToColor().ToVector4();
                Vector3 pos = Vector3.Transform(new Vector3(TaskGame2.boxUnit * 2, TaskGame2.boxUnit / 2, 0), Matrix.CreateRotationY(FMath.PI * 2 * i / 4));
                Tama tama = new Tama(pos, col);
                tamas.Add(tama);
                if (isAllClear) {
                    tama.reflectance = 0.15f;
                    tama.transmissivity = 0.75f;
                } else {
                    tama.reflectance = 0.7f;
                    tama.transmissivity = 0.0f;
                }
                tama.SetBall();
            }
            papers.Clear();
            isPapersDraw = true;
            sparkManager.Clear();
            Sound.Instance.playBgm("menu");
        }
        /// <summary>
        /// Disposes and removes the balls so the next Initialize starts from an empty list. Update
        /// indexes tamas[0] to tamas[3], so it depends on the first four entries being the ones
        /// Initialize made.
        /// </summary>
        protected override void Dispose() {
            foreach (Tama tama in tamas) {
                tama.Dispose();
            }
            tamas.Clear();
        }
        /// <summary>
        /// Caps the confetti count. papers_vt holds six vertices per piece, and spawning stops
        /// before the list could outgrow it.
        /// </summary>
        private const int maxPapers = 4096;
        protected override void Update() {
            frame++;
            avatar.Update();
            scene.Update();
            for (int i = 0; i < 4; i++) {
                Tama tama = tamas[i];
                // Angles here are integers. frame*128 turns all balls at one rate, and adding
                // 65536*i/4 (0, 16384, 32768, 49152) keeps their phases apart. The bounce is |sin|
                // scaled by boxUnit*0.5, so each ball moves between boxUnit/2 and boxUnit high, at
                // a frequency that rises by 50 per index.
                int angle = (frame * (1 << 7)) + 65536 * i / 4;
                float y = FMath.Sin(frame * (500 + i * 50) + ((9607) * i / 4)) * TaskGame2.boxUnit * 0.5f;
                tama.position = Vector3.Transform(new Vector3(TaskGame2.boxUnit * 2, TaskGame2.boxUnit / 2 + Math.Abs(y), 0), Matrix.CreateRotationY(FMath.AngleToRadian(angle)));
                tama.shapeBall.boundingSphere = new BoundingSphere(tama.position, tama.radius);
            }
            UpdatePapers();
            sparkManager.Update();

            // On about 5% of frames, 64 sparks of one random hue start from a random point (x and
            // z within ±2, y from 0.5 to 1.5). Each spark gets a random unit direction, starts
            // 0.01 along it and moves 0.005 to 0.02 per frame.
            if (Rnd.NextFloat() < 0.05f) {
                Vector4 sparkColor = new Vector4(new Hsv(Rnd.NextFloat(), 0.5f, 1f).ToVector3(), 1);
                Vector3 sparkOrigin = new Vector3(Rnd.NextFloat(-2f, 2f), Rnd.NextFloat(0.5f, 1.5f), Rnd.NextFloat(-2f, 2f));
                for (int i = 0; i < 64; i++) {
                    Vector3 vel = new Vector3(Rnd.NextFloat() - .5f, Rnd.NextFloat() - .5f, Rnd.NextFloat() - .5f);
                    vel.Normalize();
                    sparkManager.Add(new Spark(sparkOrigin + vel*.01f, vel * Rnd.NextFloat(0.005f, 0.02f), sparkColor));
                }
            }

            // The cheer plays on frames 10, 250, 490 and so on, once every 240 frames.
            if (frame % (60 * 4) == 10) {
                Sound.Instance.playSe("cheer");
            }

            // joyCount holds the joy motion for 30 frames. Once it runs out, each frame has a 1%
            // chance to start it again and a separate 1% chance to switch back to Celebrate. If
            // both hit in one frame, the later Celebrate call wins.
            if (joyCount > 0) {
                joyCount--;
            }
            if (joyCount <= 0) {
                if (Rnd.NextFloat() < 0.01f) {
                    avatar.ChangeAnimation("mot_joy", true);
                    joyCount = 30;
                }
                if (Rnd.NextFloat() < 0.01f) {
                    avatar.ChangeAnimation("Celebrate", false);
                }
            }

            // exitFrame 0 means the scene is running; the table maps frame 0 to fade -1 and frame
            // 60 to fade 0. Passing frame 1800 or pressing Start sets exitFrame to 1 and starts a
            // 30-frame music fade-out.
            if (exitFrame == 0) {
                SceneGraph.Instance.fade = FMath.LinearGraph(new float[,] { { 0, -1 }, { 60, 0 } }, frame);
                if (frame > (60*30)) {
                    exitFrame++;
                    Sound.Instance.FadeOutBgm(30);
                }
                 if(Input.Instance.isTrigger(Buttons.Start)) {
                    exitFrame++;
                    Sound.Instance.FadeOutBgm(30);
                }
            } else {
                // exitFrame 1 gives a fade of -1/30. The pre-increment makes the test true when
                // exitFrame reaches 30, so the last frame drawn has a fade of -29/30 before the
                // title task takes over.
                SceneGraph.Instance.fade = -exitFrame / 30.0f;
                if (++exitFrame >= 30) {
                    Task.change(TaskTitle.Instance);
                }
            }
        }
        /// <summary>
        /// Draw sets this as the scene's drawSceneObject callback. It skips the avatar when a
        /// sphere of radius 0.6·boxUnit around avatarPosition lies wholly outside the view frustum.
        /// Otherwise it draws the avatar with the avatarGeometry computed in Draw.
        /// </summary>
        public void drawSceneObject() {
            BoundingSphere bs = new BoundingSphere(avatarPosition, TaskGame2.boxUnit / 2 * 1.2f);
            if (SceneGraph.Instance.ViewFrustum.Contains(bs) == ContainmentType.Disjoint) {
                return;
            }
            avatar.Draw(avatarGeometry);
        }
        protected override void Draw() {
            // Scales the avatar so its height comes out at 0.9 of boxUnit, then moves it to
            // avatarPosition. drawSceneObject reads this matrix, so it must be set before the
            // scene draws.
            Matrix scale = Matrix.CreateScale(TaskGame2.boxUnit / avatar.avatarDescription.Height * 0.9f);
            avatarGeometry = scale * Matrix.CreateTranslation(avatarPosition);

            scene.setupSceneGraph();
            scene.drawSceneObject = drawSceneObject;
            // The light direction is the up vector turned 40° about X and then 5° about Y, with
            // the signs as written.
            Vector3 dirLight = Vector3.TransformNormal(new Vector3(0, 1, 0), Matrix.CreateRotationX(-40 * FMath.PI / 180) * Matrix.CreateRotationY(-5 * FMath.PI / 180));
            SceneGraph.Instance.SetDirLight(dirLight, new Color(128, 128, 128));
            SceneGraph.Instance.SetAmbient(new Color(0x50, 0x50, 0x50));
            SceneGraph.Instance.ClearBall();
            SceneGraph.Instance.ClearPointLight();
            TamaBase.AddPointLight(tamas.ToArray());

            Shape.ClearDraw();
            // A flattened ball (0.5, 0.2, 0.5 of half a box), raised a little and placed at the
            // avatar's position. It is added as shadow-only.
            Shape.AddBallShadowOnly(new ShapeBall(Matrix.CreateScale(new Vector3(0.5f, 0.2f, 0.5f) * TaskGame2.boxUnit / 2) * Matrix.CreateTranslation(new Vector3(0, TaskGame2.boxUnit / 2 * 0.2f, 0)) * Matrix.CreateTranslation(avatarPosition), Vector4.Zero, Vector4.Zero, Vector4.Zero, null, -1, TaskGame2.boxUnit * 0.5f));
            float size = TaskGame2.boxUnit;
            ShapeBase seal_shape = Shape.Get(isAllClear ? "seal0" : "seal2");
            // A fixed seed makes every frame draw the same random sequence, so each of the 5×5
            // tiles keeps its own hue offset and pulse phase. Adding frame*256 and masking to 16
            // bits cycles the hue once every 256 frames, and brightness pulses between 0.9 and
            // 1.3.
            Random r = new Random(11111);
            for (int z = -2; z <= 2; z++) {
                for (int x = -2; x <= 2; x++) {
                    Matrix geometry = Matrix.CreateScale(size / 2) * Matrix.CreateTranslation(size * x, -size / 2, size * z);
                    Vector3 col = new Hsv((((r.Next() + frame * 256)) & 65535) / 65536f, 0.4f, 1).ToVector3();
                    col *= 1.1f + FMath.Sin(frame * (1 << 10) + r.Next()) * 0.2f;
                    seal_shape.Add(MySystem.ShapeType.Normal, geometry, col);
                }
            }
            float reflectance = 0.13f;
            float refractiveIndex = 1.77f;
            foreach (Tama tama in tamas) {
                tama.shapeBall.diffuse = tama.diffuse;
                // Packs the ball's own reflectance and transmissivity with two shared constants.
                // The last component is 1/(1.77+0.1), about 0.535.
                tama.shapeBall.param = new Vector4(tama.reflectance, tama.transmissivity, reflectance, 1 / (refractiveIndex + 0.1f));
                tama.shapeBall.geometry = Matrix.CreateScale(tama.radius) * Matrix.CreateTranslation(tama.position);
                Shape.AddBall(tama.shapeBall);
            }

            scene.DrawShadowMap(new Vector3(0, 0 * TaskGame2.boxUnit, 0));
            // Picks a cube target by frame, masked with int.MaxValue so the modulo stays
            // non-negative even after frame wraps negative. The small cube at that index serves as
            // the environment while the balls' cube textures are rendered. The full-size cube at
            // the same index serves the main pass.
            int idx = (frame & int.MaxValue) % scene.cubeRenderTarget.Length;
            SceneGraph.Instance.SetEnvTexture(scene.cubeRenderTargetSmall[idx]);
            TamaBase.UpdateCubeTexture(tamas.ToArray(), 1, delegate() {
                scene.Draw(false);
            });
            SceneGraph.Instance.SetEnvTexture(scene.cubeRenderTarget[idx]);

            // The camera sways: pitch between -20° and 0°, yaw within ±60° of π (60·π·90/180/90
            // reduces to π/3) and distance from 1.5 to 3.5, each at its own rate. The view is the
            // inverse of this placement matrix.
            float angX = -10 + 10 * FMath.Sin(frame * (1 << 4));
            float angY = FMath.PI + FMath.Sin(frame * (1 << 6)) * 60 * FMath.PI * 90 / 180 / 90;
            float dist = 2.5f + FMath.Sin(frame * (1 << 5)) * 1.0f;
            Matrix world = Matrix.CreateTranslation(0, 0.16f, dist) * Matrix.CreateRotationX(angX * FMath.PI / 180) * Matrix.CreateRotationY(angY);
            Matrix view = Matrix.Invert(world);
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(25 * FMath.PI / 180, MyGame.Instance.aspectRatio, Scene.zNear, Scene.zFar);
            SceneGraph.Instance.SetCamera(view, projection);

            ShapeBall.except_id = -1;
            MyGame.Instance.SetRenderTargetBackBuffer();
            scene.Draw(true);
            DrawPapers();
            sparkManager.Draw();
        }
        private class Tama : TamaBase {
            public Tama(Vector3 position, Vector4 diffuse)
                : base(position, diffuse, Rnd.NextFloat() < .5f) {
            }
        }
        private Texture2D textureCongratulations;
        private Texture2D textureThankyou;
        private SpriteBatch sb { get { return MyGame.Instance.spriteBatch; } }
        private Scene scene { get { return MyGame.Instance.scene; } }
        private int frame;
        private int exitFrame;
        public bool isAllClear;
        private List<Tama> tamas = new List<Tama>();
        /// <summary>
        /// One confetti piece. fix marks a piece that no longer moves, and fixCount counts the
        /// frames it must spend at the floor before that. rx, ry and rz are integer angles, and
        /// drx, dry and drz are their changes per frame.
        /// </summary>
        class Paper {
            public bool fix;
            public int fixCount;
            public Vector3 position;
            public Vector3 velocity;
            public int rx, ry, rz;
            public int drx, dry, drz;
            public Color color;
        }
        private List<Paper> papers = new List<Paper>();
        private Microsoft.Xna.Framework.Vector3 avatarPosition;
        private Matrix avatarGeometry;
        private int joyCount;
        private bool isPapersDraw;
        Avatar avatar;
        private SparkManager sparkManager = new SparkManager();

        void UpdatePapers() {
            // On about 75% of frames, four pieces spawn while there is room for four more. Each
            // starts at x and z within ±1.24 at height 0, then is moved back 99.99999 steps along
            // its velocity (-0.01 per frame in y). It thus begins near height 1 and, ignoring
            // damping, reaches the floor close to that spot after about 100 frames. Spin rates
            // fall between -2048 and 2047.
            if (papers.Count <= maxPapers - 4 && Rnd.NextFloat() < 0.75f) {
                for (int i = 0; i < 4; i++) {
                    Paper paper = new Paper();
                    paper.fix = false;
                    paper.fixCount = 4;
                    paper.position = new Vector3(Rnd.NextFloat(-1.24f, 1.24f), 0, Rnd.NextFloat(-1.24f, 1.24f));
                    paper.velocity = new Vector3(Rnd.NextFloat(-1, 1), -10, Rnd.NextFloat(-1, 1)) * 0.001f;
                    paper.position += paper.velocity * -99.99999f;

                    paper.color = new Hsv(Rnd.NextFloat(), 0.7f, 0.8f).ToColor();
                    paper.rx = Rnd.Next(); paper.ry = Rnd.Next(); paper.rz = Rnd.Next();
                    paper.drx = (Rnd.Next() & 0xFFF) - 2048; paper.dry = (Rnd.Next() & 0xFFF) - 2048; paper.drz = (Rnd.Next() & 0xFFF) - 2048;
                    papers.Add(paper);
                }
            }
            foreach (Paper paper in papers) {
                if (paper.fix) {
                    continue;
                }
                paper.position += paper.velocity;
                // Below 0.002 the height is reset to a random value between 0.0001 and 0.002, so
                // settled pieces lie at slightly different heights. After four such frames
                // (fixCount starts at 4), the piece is fixed.
                if (paper.position.Y < 0.0020f) {
                    paper.position.Y = Rnd.NextFloat(0.0001f, 0.0020f);
                    if (--paper.fixCount == 0) {
                        paper.fix = true;
                    }
                }
                paper.rx += paper.drx;
                paper.ry += paper.dry;
                paper.rz += paper.drz;
                // Below 0.1 the damping factor runs from 1 down to 0 as the paper nears the
                // floor. It slows the fall and the spin and pulls rx and rz toward flat, so papers
                // lie flat once fixed.
                if (paper.position.Y < 0.1f) {
                    // For example, at height 0.025 damping is sqrt(0.25) = 0.5. The velocity is
                    // scaled by 0.5^0.1 ≈ 0.93, the spin rates are halved, and the X and Z angles'
                    // offsets from 0 are halved.
                    float damping = FMath.Pow(paper.position.Y / 0.1f, 0.5f);
                    paper.velocity *= FMath.Pow(damping, 0.1f);
                    paper.drx = (int)(paper.drx * damping);
                    paper.dry = (int)(paper.dry * damping);
                    paper.drz = (int)(paper.drz * damping);
                    paper.rx = (int)(FMath.RelativeAngle(paper.rx, 0) * damping);
                    paper.rz = (int)(FMath.RelativeAngle(paper.rz, 0) * damping);
                }
            }
            // Vertices are rebuilt only after DrawPapers has set isPapersDraw. An extra Update
            // before the next draw leaves the array as it is.
            if (!isPapersDraw) {
                return;
            }
            if (papers.Count == 0) {
                return;
            }
            VertexPositionColor[] vt = papers_vt;
            int k = 0;
            // Each piece owns the six slots at k, and k advances for fixed pieces too. Their
            // vertices stay as last written, while moving pieces are rewritten. Pieces are only
            // appended, so the slots stay stable.
            foreach (Paper paper in papers) {
                if (!paper.fix) {
                    // A flat 0.03 by 0.02 rectangle (Y scale 0), rotated about X, then Y, then Z,
                    // and moved to the piece's position.
                    Matrix geometry = Matrix.CreateScale(0.03f, 0, 0.02f) * Matrix.CreateRotationX(FMath.AngleToRadian(paper.rx)) * Matrix.CreateRotationY(FMath.AngleToRadian(paper.ry)) * Matrix.CreateRotationZ(FMath.AngleToRadian(paper.rz)) * Matrix.CreateTranslation(paper.position);
                    for (int i = 0; i < 2; i++) {
                        for (int j = 0; j < 2; j++) {
                            // Corners are stored as 0 (-,-), 1 (+,-), 2 (-,+) and 3 (+,+). Copying
                            // corners 2 and 1 after corner 3 gives the triangles 0-1-2 and 3-2-1,
                            // which cover the rectangle.
                            vt[k + i * 2 + j].Position = Vector3.Transform(new Vector3(j - 0.5f, 0, i - 0.5f), geometry);
                            vt[k + i * 2 + j].Color = paper.color;
                        }
                    }
                    vt[k + 4] = vt[k + 2];
                    vt[k + 5] = vt[k + 1];
                }
                k += 6;
            }
            isPapersDraw = false;
        }

        Effect effect;
        void DrawPapers() {
            // Marks the vertices as used so the next UpdatePapers rebuilds them. It then draws two
            // triangles per piece with the ViewProjection from the camera set in Draw.
            isPapersDraw = true;
            if (papers.Count == 0) {
                return;
            }
            effect.CurrentTechnique = effect.Techniques["RenderPaper"];
            effect.Parameters["ViewProjection"].SetValue(SceneGraph.Instance.ViewProjection);
            effect.CurrentTechnique.Passes["DrawPaper"].Apply();
            RenderStateManager.SetRenderState(MyRenderState.PaperCondition);
            MyGame.Instance.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, papers_vt, 0, papers.Count * 2);
        }
        VertexPositionColor[] papers_vt = new VertexPositionColor[maxPapers * 2 * 3];

        protected override void PostDraw() {
            Color col0 = new Color(0xF0, 0xF0, 0xF0);
            SpriteFont font = MyGame.Instance.fonts["Anzu"];
            sb.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            // The table gives the congratulations image alpha 0 at frames 0 and 30 and alpha 1 at
            // frame 60. The thank-you image uses frames 90 and 120. Both are centered
            // horizontally, and NonPremultiplied blending applies the straight alpha in these
            // colors.
            float a = FMath.LinearGraph(new float[,] { { 0, 0 }, { 60 * 0.5f, 0 }, { 60, 1 } }, frame);
            Color congratulationsColor = new Color(1, 1, 1, a);
            sb.Draw(textureCongratulations, new Vector2((MyGame.Instance.backBufferWidth - textureCongratulations.Width) / 2, 650), congratulationsColor);
            float b = FMath.LinearGraph(new float[,] { { 0, 0 }, { 60 * 1.5f, 0 }, { 60 * 2, 1 } }, frame);
            Color thankyouColor = new Color(1, 1, 1, b);
            sb.Draw(textureThankyou, new Vector2((MyGame.Instance.backBufferWidth - textureThankyou.Width) / 2, 800), thankyouColor);
            sb.End();
        }
    }
}
