using System.Linq;
using Microsoft.Xna.Framework;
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
            game.StepUntil(() => game.CurrentTask != TaskLoading.Instance, 5000);
        }

        /// <summary>
        /// One frame of the title screen covers the back buffer, where Scene.Draw cleared it, with
        /// its scene: the blue sky from the environment map and the grey cubes.
        /// </summary>
        [Fact]
        public void TitleFrameDrawsTheScene()
        {
            MySystem.Task.change(TaskTitle.Instance);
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
    }
}
