using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Selmetro.Tests
{
    [Collection("Game")]
    public class StageTests
    {
        readonly GameFixture game;

        public StageTests(GameFixture game)
        {
            this.game = game;
            game.StepUntil(() => game.CurrentTask != TaskLoading.Instance, 5000);
        }

        /// <summary>
        /// A recorded solution of every stage, [level][stage]: U, D, L, R are the arrow keys (the
        /// stick, relative to the camera), and an "a" before one holds A (the Z key) with it.
        /// </summary>
        static readonly string[][] Solutions =
        {
