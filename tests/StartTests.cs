using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace Selmetro.Tests
{
    /// <summary>The start of the game: the loading screen, the logo screen with its physics, the title.</summary>
    [Collection("Game")]
    public class StartTests
    {
        readonly GameFixture game;

        public StartTests(GameFixture game) { this.game = game; }

        [Fact]
        public void StartGoesFromTheLoadingScreenToTheLogoToTheTitle()
        {
            Assert.Equal(new MySystem.Task[] { TaskLoading.Instance, TaskLogo.Instance, TaskTitle.Instance }, game.StartTasks);
        }

        [Fact]
        public void LogoBallsRollTogetherOnTheFloorThenTheTitleFollows()
        {
            game.Do(() => MySystem.Task.change(TaskLogo.Instance));
            game.Step(1);
            var objects = game.Do(() => GameFixture.Field<PhysicsObjectManager>(TaskLogo.Instance, "physicsObjectManager").physicsObjectList.ToArray());
            var balls = objects.Where(o => o.GetType().Name == "Ball").ToArray();
            Assert.Equal(4, balls.Length);
            // They drop 2 from the centre and roll in to meet there.
            Assert.True(game.StepUntil(() => balls.All(b => new Vector2(b.body.Position.X, b.body.Position.Z).Length() < 1.2f && b.body.Position.Y < 0.6f), 100));
            Assert.True(game.StepUntil(() => game.CurrentTask == TaskTitle.Instance, 250));
        }
    }
}
