/*
 * Drives Input with keyboard keys held through the game fixture: a held Z reads as button A,
 * triggers on its first update only, then auto-repeats, and the first key pressed picks the
 * player's pad. Each Input is initialised before its first Update, and every held key is released
 * at the end so later tests start with nothing down.
 */
using Microsoft.Xna.Framework.Input;
using MySystem;
using Xunit;

namespace Selmetro.Tests
{
    [Collection("Game")]
    public class InputTests
    {
        readonly GameFixture game;

        public InputTests(GameFixture game) { this.game = game; }

        [Fact]
        public void HeldButtonRepeatsAfterFifteenFramesThenEveryFive()
        {
            var input = new Input();
            input.Initialize();
            game.Hold(Keys.Z);
            var repeats = new System.Collections.Generic.List<int>();
            for (int frame = 1; frame <= 26; frame++)
            {
                input.Update();
                if (frame == 1) Assert.True(input.isTrigger(Buttons.A));
                if (frame == 2) Assert.False(input.isTrigger(Buttons.A));
                if (input.isAutoRepeat(Buttons.A)) repeats.Add(frame);
            }
            // Repeats come on the 15th update of the hold and then every 5th, so 26 updates give
            // 15, 20 and 25.
            Assert.Equal(new[] { 15, 20, 25 }, repeats);

            game.Release();
            input.Update();
            Assert.True(input.isReleaseTrigger(Buttons.A));
            // Holding again after the release restarts the count, so 14 updates show no repeat.
            game.Hold(Keys.Z);
            for (int frame = 1; frame <= 14; frame++)
            {
                input.Update();
                Assert.False(input.isAutoRepeat(Buttons.A));
            }
            game.Release();
        }

        [Fact]
        public void FirstPadPressedBecomesThePlayer()
        {
            // A direction chooses the player, and so does Start alone, as a player starts with it.
            foreach (var (key, button) in new[] { (Keys.Down, Buttons.DPadDown), (Keys.Enter, Buttons.Start) })
            {
                var input = new Input();
                input.Initialize();
                input.Update();

                game.Hold(key);
                input.Update();
                Assert.Equal(0, input.playerPadIndex);
                Assert.True(input.isPress(button));
                game.Release();
            }
        }
    }
}
