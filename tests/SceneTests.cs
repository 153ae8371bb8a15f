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
                RenderTargetCube[] maps = MyGame.Instance.scene.cubeRenderTarget;
                return Enumerable.Range(0, maps.Length).Select(i => Difference(maps[i], maps[(i + 1) % maps.Length])).ToArray();
            });
            double wrap = steps[steps.Length - 1];
            Assert.True(steps[0] > 0);
            Assert.True(wrap < 1.5 * steps.Take(steps.Length - 1).Average(), "wrap " + wrap + ", step " + steps[0]);
        }

        static double Difference(TextureCube a, TextureCube b)
        {
            var pixelsA = new Color[a.Size * a.Size];
            var pixelsB = new Color[pixelsA.Length];
            a.GetData(CubeMapFace.PositiveX, pixelsA);
            b.GetData(CubeMapFace.PositiveX, pixelsB);
            return Enumerable.Range(0, pixelsA.Length).Average(i => Math.Abs(pixelsA[i].R - pixelsB[i].R) + Math.Abs(pixelsA[i].G - pixelsB[i].G) + Math.Abs(pixelsA[i].B - pixelsB[i].B));
        }
    }
}
