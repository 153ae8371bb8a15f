/*
 * Acts as a singleton task that fades in, performs loading steps spread over many frames, and
 * shows their progress as a mosaic. Each opaque pixel of a small image becomes a square tile that
 * appears as progress grows. Update advances the steps and the fade, Draw turns cubeBgIndex,
 * jobIndex and frame into a progress value, and PostDraw blinks a centred label. LoadContent must
 * run before the first Draw, because the tile image, its pixel array and the tile count come from
 * it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using MySystem;
using Utility;

namespace Selmetro
{
    /// <summary>
    /// Loading screen task: runs the 90 cube background render steps, then seven content jobs, one
    /// step every fourth frame after frame 120, and hands over to the logo screen once both are done.
    /// </summary>
    class TaskLoading : MySystem.Task
    {
        public static readonly TaskLoading Instance = new TaskLoading();

        const int JobCount = 7;

        int cubeBgIndex;
        int jobIndex;
        int frame;

        int exitFrame;

        Texture2D textureHeloli;
        Texture2D textureNowLoading;
        Color[] heloli;
        /// <summary>
        /// Number of pixels with nonzero alpha; each one is drawn as a tile.
        /// </summary>
        int heloliTileCount;

        /// <summary>
        /// Stays fixed for the whole run. Draw rebuilds its generator from it every frame, so each
        /// tile gets the same random threshold each time. A new seed in Initialize changes the tile
        /// order from run to run.
        /// </summary>
        int randomSeed;

        SpriteBatch sb { get { return MyGame.Instance.spriteBatch; } }

        private TaskLoading() { }
        override public void LoadContent()
        {
            textureNowLoading = MyGame.Instance.Content.Load<Texture2D>(@"texture/NowLoading");
            textureHeloli = MyGame.Instance.Content.Load<Texture2D>(@"texture/heloli");
            heloli = new Color[textureHeloli.Width * textureHeloli.Height];
            textureHeloli.GetData(heloli);
            heloliTileCount = 0;
            foreach (var x in heloli)
                if (x.A > 0)
                    heloliTileCount++;
        }
        override protected void Initialize()
        {
            frame = 0;
            exitFrame = 0;
            cubeBgIndex = 0;
            jobIndex = 0;

            MySystem.SceneGraph.Instance.fade = 0f;

            randomSeed = Utility.Rnd.Next();
        }

        override protected void Dispose()
        {

        }

        bool isLoadBusy()
        {
            // Cube steps all come before the jobs, so a jobIndex below JobCount also covers
            // unfinished cube steps. Motion loading is checked separately.
            return MyGame.Instance.isLoadMotionBusy() || jobIndex < JobCount;
        }

        override protected void Update()
        {
            ++frame;

            // Steps run on frames 124, 128 and so on. The 90 cube steps end at frame 480, with
            // InitializeEnd called right after the last one, and the seventh job runs at frame
            // 508.
            if (frame > 120 && (frame & 3) == 0)
            {
                if (cubeBgIndex < 90)
                {
                    MyGame.Instance.scene.InitializeRender(cubeBgIndex++);
                    if (cubeBgIndex == 90) MyGame.Instance.scene.InitializeEnd();
                }
                else if (jobIndex < JobCount)
                {
                    var graphicsDevice = MyGame.Instance.GraphicsDevice;
                    var content = MyGame.Instance.Content;

                    switch (jobIndex)
                    {
                        case 0: Arrow.LoadContent(graphicsDevice, content); break;
                        // Job 1 creates the sphere vertex buffers that ShapeBall's draw methods
                        // depend on.
                        case 1: ShapeBall.LoadContent(graphicsDevice, content); break;
                        case 2: TaskGame.Instance.LoadContent(); break;
                        case 3: TaskGame2.Instance.LoadContent(); break;
                        case 4: TaskTitle.Instance.LoadContent(); break;
                        case 5: TaskLogo.Instance.LoadContent(); break;
                        case 6: TaskEnding.Instance.LoadContent(); break;
                    }
                    ++jobIndex;
                }
            }

            if (exitFrame == 0)
            {
                // The fade value is read off the two-point graph (0, -1) to (5, 0) at the current
                // frame, bringing the screen in over the first few frames.
                MySystem.SceneGraph.Instance.fade
                    = Utility.FMath.LinearGraph(
                    new float[2, 2] { { 0, -1 }, { 5, 0 } }, frame);

                // The frame > 300 floor sets a minimum time on screen. Because the steps end at
                // frame 508, the exit starts at frame 508 at the earliest, and later if motion
                // loading is still busy.
                if (!isLoadBusy() && frame > 300)
                    ++exitFrame;
            }
            else
            {
                // Fades out over about 30 frames: exitFrame 1 gives -1/28, and the switch to the
                // logo screen happens once it reaches 30, at about -29/28.
                MySystem.SceneGraph.Instance.fade = -exitFrame / 28f;
                if (++exitFrame >= 30)
                    change(TaskLogo.Instance);
            }
        }

        override protected void Draw()
        {
            MyGame.Instance.SetRenderTargetBackBuffer();
            MyGame.Instance.GraphicsDevice.Clear(ClearOptions.Target, new Hsv(0.55f, 0.2f, 0.3f).ToColor(), 1f, 0);

            // The 97 steps make up 70% of the progress and the first 120 frames the other 30%. At
            // frame 60 with nothing loaded, progress is 0.15; at frame 300 with 45 steps done, it
            // is 0.3 + 0.7 * 45 / 97, about 0.62. With all steps done it is 1.0.
            float progress = (0.7f * (cubeBgIndex + jobIndex)) / (90 + JobCount);

            if (frame < 120)
                progress += 0.3f * frame / 120f;
            else
                progress += 0.3f;

            //描画開始
            sb.Begin();
            {
                int heloliWidth = textureHeloli.Width;
                int heloliHeight = textureHeloli.Height;
                int tileCount = heloliTileCount;
                int tileSize = 20;
                int tileMargin = 4;

                // Tiles are 20 pixels with 4-pixel gaps, so an image 10 pixels wide gives a grid
                // 10 * 20 + 9 * 4 = 236 pixels wide, centred on the back buffer.
                int gridWidth = tileSize * heloliWidth + tileMargin * (heloliWidth - 1);
                int gridHeight = tileSize * heloliHeight + tileMargin * (heloliHeight - 1);
                int x = (MyGame.Instance.backBufferWidth - gridWidth) / 2;
                int y = (MyGame.Instance.backBufferHeight - gridHeight) / 2;
                Color backColor = new Hsv(0.55f, 0.2f, 0.1f).ToColor();

                // Recreated from the same seed every frame, and pixels are visited in the same
                // order, so each tile draws the same number every frame. Since progress never
                // falls, tiles are only added and never flicker.
                System.Random rnd = new Random(randomSeed);

                for (int dy = 0; dy < heloliHeight; dy++)
                {
                    for (int dx = 0; dx < heloliWidth; dx++)
                    {
                        Color col = heloli[textureHeloli.Width * dy + dx];
                        if (col.A == 0) continue;
                        var limit = (rnd.Next() & int.MaxValue) % tileCount;
                        // Thresholds lie between 0 and tileCount - 1 and the bound is scaled by
                        // 1.1, so every tile is shown once progress passes about 0.91. With 100
                        // tiles and progress 0.5, tiles whose threshold is below 55 appear.
                        bool visible = limit < progress * tileCount * 1.1f;
                        if (visible)
                        {
                            sb.Draw(MyGame.Instance.texture1x1white,
                                new Rectangle(x + dx * (tileSize + tileMargin), y + dy * (tileSize + tileMargin), tileSize, tileSize), visible ? col : backColor);
                        }
                    }
                }
            }
            sb.End();
        }

        override protected void PostDraw()
        {
            Color color = new Color(240, 240, 240);
            SpriteFont font = MyGame.Instance.fonts["Anzu"];
            {
                // Bit 16 of frame blinks the label: it is shown for 16 frames and hidden for the
                // next 16.
                if ((frame & 16) == 0)
                {
                    sb.Begin();
                    sb.Draw(textureNowLoading,
                        new Vector2(
                            (MyGame.Instance.backBufferWidth - textureNowLoading.Width) / 2,
                            (MyGame.Instance.backBufferHeight - textureNowLoading.Height) / 2),
                        Color.White);
                    sb.End();
                }
            }
        }
    }
}
