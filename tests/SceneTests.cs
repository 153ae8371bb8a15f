using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Selmetro.Tests
{
    [Collection("Game")]
    public class SceneTests
    {
        readonly GameFixture game;

        public SceneTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// One frame of the title screen covers the back buffer, where Scene.Draw cleared it, with
        /// its scene: the blue sky from the environment map and the grey cubes.
        /// </summary>
        [Fact]
        public void TitleFrameDrawsTheScene()
        {
            game.Do(() => MySystem.Task.change(TaskTitle.Instance));
            game.Step(8);
            Color[] pixels = game.Do(() =>
            {
                var data = new Color[game.Game.backBuffer.Width * game.Game.backBuffer.Height];
                game.Game.backBuffer.GetData(data);
                return data;
            });
            Color clear = new Color(200, 215, 230);
            Assert.True(pixels.Count(c => c == clear) < pixels.Length / 100);
            Assert.True(pixels.Count(c => c.B > c.R + 20) > pixels.Length / 10);
            Assert.True(pixels.Count(c => c.R == c.G && c.G == c.B) > pixels.Length / 10);
        }

        /// <summary>
        /// The screens cycle through the loading screen's cube maps; from the last back to the first
        /// the sky moves no more than from one map to the next.
        /// </summary>
        [Fact]
        public void BackgroundLoopWrapsWithoutAJump()
        {
            double[] steps = game.Do(() =>
            {
                Color[][] faces = MyGame.Instance.scene.cubeRenderTarget.Select(Face).ToArray();
                return Enumerable.Range(0, faces.Length).Select(i => Difference(faces[i], faces[(i + 1) % faces.Length])).ToArray();
            });
            double wrap = steps[steps.Length - 1];
            Assert.True(steps[0] > 0);
            Assert.True(wrap < 1.5 * steps.Take(steps.Length - 1).Average(), "wrap " + wrap + ", step " + steps[0]);
        }

        /// <summary>
        /// A scene's plain copy to the screen (no bloom) puts each pixel of the scene on its own
        /// screen pixel: one-pixel stripes stay sharp.
        /// </summary>
        [Fact]
        public void PlainCopyKeepsEachPixelOfTheScene()
        {
            Color[] row = game.Do(() =>
            {
                var scene = game.Game.backBuffer;
                scene.SetData(Enumerable.Range(0, scene.Width * scene.Height).Select(i => i % 2 == 0 ? Color.Black : Color.White).ToArray());
                MySystem.Filter.Instance.DrawLastRenderScreen();
                var screen = new Color[scene.Width];
                game.Game.GraphicsDevice.GetBackBufferData(new Rectangle(0, scene.Height / 2, scene.Width, 1), screen, 0, screen.Length);
                return screen;
            });
            Assert.All(Enumerable.Range(0, row.Length), x => Assert.InRange(row[x].R, x % 2 == 0 ? 0 : 250, x % 2 == 0 ? 5 : 255));
        }

        /// <summary>
        /// Mipmaps made on the CPU halve an odd-sized texture as a whole: the right-hand part of a
        /// 5x5 texture is the right-hand texel of its 2x2 level.
        /// </summary>
        [Fact]
        public void MipmapOfAnOddSizedTextureShrinksTheWholeImage()
        {
            Color[] level = game.Do(() =>
            {
                var texture = new Texture2D(game.Game.GraphicsDevice, 5, 5, true, SurfaceFormat.Color);
                texture.SetData(Enumerable.Range(0, 25).Select(i => i % 5 >= 2 ? Color.White : Color.Black).ToArray());
                Utility.Basic2D.GenerateMipmap(texture);
                var texels = new Color[4];
                texture.GetData(1, null, texels, 0, 4);
                return texels;
            });
            Assert.Equal(new byte[] { 0, 255, 0, 255 }, level.Select(c => c.R).ToArray());
        }

        /// <summary>
        /// Of many balls, only those in view are drawn, however many there are.
        /// </summary>
        [Fact]
        public void OnlyBallsInViewAreDrawnAmongMoreThan32()
        {
            game.Do(() => MySystem.Task.change(TaskTitle.Instance));
            game.Step(2);
            long draws = game.Do(() =>
            {
                BoundingFrustum view = MySystem.SceneGraph.Instance.ViewFrustum;
                Vector3 inView = view.GetCorners().Aggregate(Vector3.Zero, (sum, corner) => sum + corner) / 8;
                var balls = Enumerable.Range(1, 33).Select(id => new ShapeBall(Matrix.CreateTranslation(id == 33 ? inView : new Vector3(1e6f)), Vector4.One, Vector4.One, Vector4.One, null, id, 1)).ToArray();
                long before = game.Game.GraphicsDevice.Metrics.DrawCount;
                ShapeBall.Draw(balls, false);
                return game.Game.GraphicsDevice.Metrics.DrawCount - before;
            });
            Assert.Equal(1, draws);
        }

        static Color[] Face(TextureCube map)
        {
            var pixels = new Color[map.Size * map.Size];
            map.GetData(CubeMapFace.PositiveX, pixels);
            return pixels;
        }

        static double Difference(Color[] a, Color[] b)
        {
            return Enumerable.Range(0, a.Length).Average(i => Math.Abs(a[i].R - b[i].R) + Math.Abs(a[i].G - b[i].G) + Math.Abs(a[i].B - b[i].B));
        }
    }
}
