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
            new[] { "U U U U R", "D D D", "U U U U U R", "R D D R R R R R U U", "U R U U U U U U U L", "U aU U aU", "D D R aU U R U aL L aU aL D L aL L aU", "U aU U aU", "U U U aU U L U aR", "U aU aU aU aU" },
            new[] { "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R" },
            new[] { "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R" },
            new[] { "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R" },
            new[] { "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R", "U U U U R" },
        };

        static object Get(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        static object Player { get { return Get(TaskGame2.Instance, "player"); } }
        static bool Moving { get { return Get(Player, "moveType").ToString() != "None"; } }
        static string Mode { get { return Get(TaskGame2.Instance, "mode").ToString(); } }
        static bool InScript { get { return Get(TaskGame2.Instance, "script") != null; } }

        /// <summary>One update as MyGame.Update makes it (input, then the task), without drawing.</summary>
        static void Update(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                MySystem.Input.Instance.Update();
                MySystem.Task.update();
            }
        }

        static bool UpdateUntil(Func<bool> condition, int max)
        {
            for (int i = 0; i < max && !condition(); i++) Update();
            return condition();
        }

        /// <summary>Presses A through the guide's script, calling back with each balloon shown.</summary>
        void PassScript(Action<string> onBalloon = null)
        {
            for (int i = 0; i < 400 && InScript; i++)
            {
                if (onBalloon != null && MyGame.Instance.naviBalloon != null)
                    onBalloon(string.Join("\n", MyGame.Instance.naviBalloon.messages));
                game.Hold(Keys.Z);
                Update();
                game.Release();
                Update();
            }
            Assert.False(InScript);
        }

        static Keys Arrow(string token)
        {
            switch (token[token.Length - 1])
            {
                case 'U': return Keys.Up;
                case 'D': return Keys.Down;
                case 'L': return Keys.Left;
                default: return Keys.Right;
            }
        }

        static Vector3 LocalTrans { get { return (Vector3)Get(Player, "localTrans"); } }

        /// <summary>
        /// On a goal with no ball the player must stand near the middle of the cell, as a player
        /// steers there by sight: the last key, held one update, shows how the arrows move the
        /// player in the cell (each next arrow clockwise turns the way a quarter), then the arrows
        /// that lead back toward the middle are held along each axis in turn.
        /// </summary>
        void WalkToTheMiddle(Keys last)
        {
            Keys[] arrows = { Keys.Up, Keys.Right, Keys.Down, Keys.Left };
            Vector3 before = LocalTrans;
            game.Hold(last);
            Update();
            game.Release();
            Vector2 way = new Vector2(LocalTrans.X - before.X, LocalTrans.Z - before.Z);
            Vector2[] ways = new Vector2[4];
            for (int i = 0, k = Array.IndexOf(arrows, last); i < 4; i++, k = (k + 1) % 4, way = new Vector2(-way.Y, way.X))
                ways[k] = way;
            for (int axis = 0; axis < 2 && Mode == "Play"; axis++)
            {
                Func<Vector2, float> along = v => axis == 0 ? v.X : v.Y;
                Func<float> offset = () => along(new Vector2(LocalTrans.X, LocalTrans.Z));
                int key = Array.FindIndex(ways, w => along(w) * offset() < -1e-6f);
                if (key < 0) continue;
                game.Hold(arrows[key]);
                UpdateUntil(() => Math.Abs(offset()) < 0.02f || Mode != "Play", 20);
                game.Release();
            }
            UpdateUntil(() => Mode != "Play", 2);
        }

        /// <summary>
        /// Starts the stage, passes its opening, and plays its solution key by key: each key is held
        /// until the move starts and let go until it ends. Where no ball is to be placed, the last
        /// key is held on until the player stands in the middle of the goal.
        /// </summary>
        void Play(int level, int stage)
        {
            string name = "stage " + level + "-" + (stage + 1);
            TaskGame2.Instance.SetStage(level, stage);
            MySystem.Task.change(TaskGame2.Instance);
            Update();
            string[] map = StageInfo.stageList[level][stage].stageMap;
            int boxes = int.Parse(map[2].Split(' ')[0]);
            int balls = int.Parse(map[3 + boxes].Split(' ')[0]);
            Assert.Equal(boxes, ((System.Collections.IList)Get(TaskGame2.Instance, "boxes")).Count);
            Assert.Equal(balls, ((System.Collections.IList)Get(TaskGame2.Instance, "tamas")).Count);
            PassScript();

            string[] tokens = Solutions[level][stage].Split(' ');
            foreach (string token in tokens)
            {
                Assert.True(Mode == "Play", name + ": cleared before its last move");
                if (token[0] == 'a') game.Hold(Keys.Z, Arrow(token)); else game.Hold(Arrow(token));
                Assert.True(UpdateUntil(() => Moving, 120), name + ": no move on " + token);
                game.Release();
                Assert.True(UpdateUntil(() => !Moving, 200), name + ": move did not end");
                Update(10);
            }
            if (!UpdateUntil(() => Mode != "Play", 60))
                WalkToTheMiddle(Arrow(tokens[tokens.Length - 1]));
            Assert.True(Mode != "Play", name + " not cleared");
            Assert.Equal(tokens.Length, (int)Get(Player, "step"));
            Assert.Equal(tokens.Length, MyGame.Instance.gameInfo.stepRecord[level][stage]);
        }

        [Fact]
        public void EveryStageIsClearedByItsRecordedSolution()
        {
            game.Do(() =>
            {
                for (int level = 0; level < TaskGame2.LevelCount; level++)
                {
                    for (int stage = 0; stage < 10; stage++)
                    {
                        Play(level, stage);
                        if (stage < 9 || level < 3)
                            Assert.Equal("Clear", Mode);
                    }
                }
            });
        }

        [Fact]
        public void TrialClearOfBeginnerTenRunsTheTrialEndAndReturnsToTheTitle()
        {
            game.Do(() =>
            {
                Assert.True(Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode);
                Play(1, 9);
                Assert.Equal("ClearTrial", Mode);
                string last = null;
                PassScript(text => last = text);
                Assert.Contains(last, new[] { MessageTable.M["b10_e4"], MessageTable.M["B10_e4"] });
                Assert.True(UpdateUntil(() => game.CurrentTask == TaskTitle.Instance, 100));
            });
        }

        [Fact]
        public void BoughtClearsOfAdvancedAndSuperTenLeadToTheEnding()
        {
            game.Do(() =>
            {
                Microsoft.Xna.Framework.GamerServices.Guide.SetBoughtForTest(true);
                try
                {
                    foreach (int level in new[] { 3, 4 })
                    {
                        Play(level, 9);
                        Assert.Equal("AllClear", Mode);
                        Assert.Equal(level == 4, TaskEnding.Instance.isAllClear);
                        PassScript();
                        Assert.True(UpdateUntil(() => game.CurrentTask == TaskEnding.Instance, 100));
                    }
                }
                finally
                {
                    Microsoft.Xna.Framework.GamerServices.Guide.SetBoughtForTest(false);
                }
            });
        }
    }
}
