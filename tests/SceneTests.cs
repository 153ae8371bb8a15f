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
