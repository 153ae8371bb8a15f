/*
 * Plays the stage task through its keys and checks the task's private fields, read by name inside
 * game.Do, for the mode, the player's step and cell, the balls and the camera. Each test first
 * starts stage 0 and passes the opening script until the mode reads Play. StepUp holds Up only
 * until a move starts and then waits for it to end, so one call is one step.
 */
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using MySystem;
using Xunit;

namespace Selmetro.Tests
{
    /// <summary>
    /// The keys of play in a stage: the pause menu and giving up, undo, and the camera.
    /// </summary>
    [Collection("Game")]
    public class PlayTests
    {
        readonly GameFixture game;

        public PlayTests(GameFixture game)
        {
            this.game = game;
            // xUnit builds a new instance for each test, so every test first starts stage 0
            // afresh, even one that then starts another stage.
            Start(0);
        }

        void Start(int stage)
        {
            game.Do(() => { TaskGame2.Instance.SetStage(0, stage); Task.change(TaskGame2.Instance); });
            game.Step(1);
            PassScript();
        }

        void PassScript()
        {
            game.PassScript();
            Assert.True(game.StepUntil(() => Mode == "Play", 100));
        }

        object Get(string name) { return game.Do(() => GameFixture.Field<object>(TaskGame2.Instance, name)); }
        string Mode { get { return Get("mode").ToString(); } }
        object Player { get { return Get("player"); } }
        int Step { get { return (int)GameFixture.Field<object>(Player, "step"); } }
        bool Moving { get { return GameFixture.Field<object>(Player, "moveType").ToString() != "None"; } }
        object Cell { get { return GameFixture.Field<object>(Player, "targetBox"); } }

        void StepUp()
        {
            game.Hold(Keys.Up);
            Assert.True(game.StepUntil(() => Moving, 60));
            game.Release();
            Assert.True(game.StepUntil(() => !Moving, 200));
        }

        [Fact]
        public void BackUndoesAStep()
        {
            // T-6: a stage with a ball.
            Start(5);
            object start = Cell;
            StepUp();
            Assert.Equal(1, Step);
            Assert.NotEqual(start, Cell);
            // The balls are kept before the undo so that their render targets can be checked after
            // it.
            var balls = ((System.Collections.IEnumerable)Get("tamas")).Cast<object>().ToArray();
            Assert.NotEmpty(balls);
            game.Press(Keys.Back);
            // Back takes the step count from 1 back to 0 within 30 steps.
            Assert.True(game.StepUntil(() => Step == 0, 30));
            Assert.Equal(start, Cell);
            // The balls put back are new ones; the ones they replace have let go of their render
            // targets.
            Assert.All(balls, ball => Assert.True(GameFixture.Field<Microsoft.Xna.Framework.Graphics.RenderTargetCube>(ball, "renderTargetCube").IsDisposed));
        }

        [Fact]
        public void PauseMenuSettingsChangeTheVolumeAndRetryRestartsTheStage()
        {
            object start = Cell;
            StepUp();
            // The volume is set to 5 first, so one Right press must read 6.
            game.Do(() => MyGame.Instance.gameInfo.seVolume = 5);
            // Enter opens the pause menu, where Down then Z opens the settings.
            game.Press(Keys.Enter);
            game.Press(Keys.Down);
            game.Press(Keys.Z);
            Assert.Equal("Setting", Mode);
            // The settings cursor stays where it was left: row 1 is the SE volume.
            while ((int)Get("settingCursor") != 1) game.Press(Keys.Down);
            game.Press(Keys.Right);
            Assert.Equal(6, MyGame.Instance.gameInfo.seVolume);
            game.Press(Keys.Down);
            game.Press(Keys.Z);
            Assert.Equal("Help", Mode);
            game.Press(Keys.X);
            Assert.Equal("Setting", Mode);
            game.Press(Keys.X);
            Assert.True(game.StepUntil(() => Mode == "Menu", 30));

            // The menu cursor is still on the settings entry, so one Down then Z gives Retry.
            game.Press(Keys.Down);
            game.Press(Keys.Z);
            Assert.Equal("Retry", Mode);
            // The stage fades out and starts again from its opening.
            Assert.True(game.StepUntil(() => Step == 0 && Get("script") != null, 60));
            PassScript();
            Assert.Equal(start, Cell);
        }

        [Fact]
        public void GuideSpeaksJapaneseUnderAJapaneseSystem()
        {
            game.Do(() =>
            {
                CultureInfo culture = CultureInfo.CurrentCulture;
                // The culture is switched only for this block and put back in finally, so a
                // failing assert still leaves later tests under the previous culture.
                CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
                try
                {
                    // Entering the task again under the Japanese culture must bring up the guide's
                    // balloon, whose lines joined by newlines equal the t1_1 entry of
                    // MessageTable.M.
                    Task.change(TaskGame2.Instance);
                    Assert.True(game.StepUntil(() => MyGame.Instance.naviBalloon != null, 100));
                    Assert.Equal(MessageTable.M["t1_1"], string.Join("\n", MyGame.Instance.naviBalloon.messages));
                    // A frame draws the balloon's Japanese text with the game's font.
                    game.Step(8);
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
            });
        }

        /// <summary>
        /// Reads a camera field by name and converts it to T, so a boxed value of another numeric
        /// type still reads as an int.
        /// </summary>
        T Camera<T>(string name) { return (T)System.Convert.ChangeType(GameFixture.Field<object>(Get("camera"), name), typeof(T)); }

        [Fact]
        public void ShouldersTurnTheCameraAndTriggersZoom()
        {
            int yaw = Camera<int>("targetLocalYaw");
            game.Press(Keys.W);
            // One W press adds 16384 to the target yaw; the two Q presses then take 32768 off,
            // ending 16384 below the start.
            Assert.Equal(yaw + 16384, Camera<int>("targetLocalYaw"));
            game.Press(Keys.Q);
            game.Press(Keys.Q);
            Assert.Equal(yaw - 16384, Camera<int>("targetLocalYaw"));
            // Zoom stops at two steps either way.
            for (int i = 0; i < 5; i++) game.Press(Keys.A);
            Assert.Equal(2, Camera<int>("targetFov"));
        }

        [Fact]
        public void PauseMenuClosesAndGivesUpToTheTitle()
        {
            game.Press(Keys.Enter);
            Assert.Equal("Menu", Mode);
            game.Press(Keys.X);
            Assert.Equal("Play", Mode);
            game.Press(Keys.Enter);
            game.Press(Keys.Up);
            game.Press(Keys.Z);
            Assert.Equal("Giveup", Mode);
            // The guide says its give-up line, then the stage fades out to the title.
            for (int i = 0; i < 100 && game.CurrentTask != TaskTitle.Instance; i++) game.Press(Keys.Z);
            Assert.Same(TaskTitle.Instance, game.CurrentTask);
        }
    }
}
