/*
 * Plays every stage from a recorded key solution, running updates without drawing, and checks that
 * each stage leaves Play with its step count and record equal to the number of moves. Play sets up
 * the stage, checks its box and ball counts against the stage map, and passes the opening. It then
 * feeds each token through Arrow as held keys. WalkToTheMiddle finishes stages that clear only
 * once the player stands near the goal's centre. The other tests reuse Play and follow the clear
 * into the next stage, the trial end or the ending.
 */
using System;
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
        }

        /// <summary>
        /// A recorded solution of every stage, [level][stage]: U, D, L, R are the arrow keys (the
        /// stick, relative to the camera), and an "a" before one holds A (the Z key) with it.
        /// </summary>
        static readonly string[][] Solutions =
        {
            new[] { "U U U U R", "D D D", "U U U U U R", "R D D R R R R R U U", "U R U U U U U U U L", "U aU U aU", "D D R aU U R U aL L aU aL D L aL L aU", "U aU U aU", "U U U aU U L U aR", "U aU aU aU aU" },
            new[] { "U aR D R R aU U aU", "R D D L aU aD D aD U U aU U aU", "aU U R aU U aL L aL U U U aR R R R aR", "U U U U aU U R U U L D D aD aD aD aD aD aD aD", "R R R aU U aU U aU U L aL L aL U R aR R aR", "U U U U U U U U R", "U aR R aR D R R aU U R R R aU U aU U U U aR aR", "U R aU U aU U U U L D aR R R R aR U U L D aR R R R aR", "aU U aU U R U aU U L D D aR aR", "D D D R D L L aL aL U R D aL L aL U aL L aL L aU aU aU aR aR aR" },
            new[] { "U R aR D R R aU U aU U aU L L U L aU aR aR R R aD aD", "U U U U U U R R R U U", "R R U L L aL aU R U U aL D D R aD aL aL aU R U U aL D D R aD aL", "aR D D D L D D aL L L aL D D aD L L aD aR D D L L L L aL aD D D aR R R aR", "U aR D R R aU U aU U R U L L aU L U U aU U L U aR D D D D R D aD aR", "R aU U aU U aU U aU U aU U aU U aU U aU U aU U U U aL L L D R aU U U U aR aR", "L U U aR L L L aU aL aL U U R D aL L L L aD aL L L aL aL L D D D D D aD D D aD", "U U R aR R aR R aR U R R U aD aL D D aL L aL L U L D aR R R R aU aU aU aR aR", "R R U aU U aU aR U aU L D L aR aU aU aR aR R R D L aD D aD U L aU R U aU", "U aU U L aD U aR R aR U R U aL L aL L L L aL aD aD aD aD aR R R aU aU aU aR aR" },
            new[] { "aU U R U U U U U U U L aD D R D D aL L aL D D D aL aL L L aD D D R U aU U L D aR R R R aD aD aD", "D R D D D L aU D R D D D L aU U aU U aU U U U aR aR aR aR aD D D aL U U R aD L D D aL aL aL aD aD aD", "U R aU U L U R R D D aL R aL R aL U U L L D D D R aU D L D R R aU L L D D R U aR D D L U aR", "U L L L D aL U L L U aR R R aD R D L aL L U R U L aD R D D R R aU L L D D aR R R aR U U L D aL", "U U aR R aR L L D L D aR R aR R aR R U R aD U R R aD aD aD aL L L aU aU aL L L U R D D L aU L D L aU", "U U U U U R D D aD aD aR aD aD aL D aU aU R R U U aL L L aL aL R aD aR aR aD R R D L U U R aD R R U R R aR", "R U U L aD D aD U U U R U L L aD aR aR aR aR aR U U R R aD D D aD L L U U aR R aR R aR R aR R aR R aR R aR", "U L U aR R aR U U L aD D aD D aD D aD D D D aR aR U U U U R R aD aD aD D D aD aD L L U R aD D D D aD aD aD aD", "R R aU R aU R U U L L L aD aR R R aU L L D aL aU R aU aU U R R aD L L U L aD aD aR U U aL aD R D aD", "D L L L L L U U aR aR aR aR U aL aD D D L U aL L aL L aL R R R R D aL L aD L D aL aL aL aL" },
            new[] { "R R U U aL U L L aD D L D R U U R R aD D D D R U aL U U L aD D aD D D D aL aU U U aL L L U R R D aL aD", "U aU U aL D L L aU U L L L L L L aL aL aU aL U U U R D D D D aL D L aU U aU U U U aU", "U U U U U U R R D D D D D D R R U U U U U U U U U U U U U U", "U U U aU D D D D D D R D aL", "aU R R R aR U U U aL L aL L aL L L L aD aR R R aR aR aR aR R R D L D R R aU aU aL", "U L U R R aD L aR aR aR aR aR U U R R aD D D aD R R U U aL D D L L aD aD aD aD U aL aU aU L L D R R aU L L U U aR", "U U U U U U U R aU U aR L U aR R aR D R aR R R R aU aL L L aD R R U aL L aD D aD D D aD D L U aR R R R aR aR D D L U aR", "U U U U U R R D D aD aD aD aL R D R U aL L aL D D D aD D aD", "D D D aD U U U U U U U R U L L aD aD aD aD aD aD aD aD aD R R D D aL L L aL U U R R aD L L D D aL aL aL aL aL aL aL aL U U R D aL", "R aU U L U aR U R R D aL R D aL L aU R R U aR L D D R aU U U L U R D aL R D D D L aU" },
        };

        static object Get(object o, string name)
        {
            return GameFixture.Field<object>(o, name);
        }

        static object Player { get { return Get(TaskGame2.Instance, "player"); } }
        static bool Moving { get { return Get(Player, "moveType").ToString() != "None"; } }
        static string Mode { get { return Get(TaskGame2.Instance, "mode").ToString(); } }
        static bool InScript { get { return Get(TaskGame2.Instance, "script") != null; } }

        /// <summary>Updates of the game, as MyGame runs them, without drawing.</summary>
        void Update(int count = 1)
        {
            game.Step(count, false);
        }

        bool UpdateUntil(Func<bool> condition, int max)
        {
            return game.StepUntil(condition, max, false);
        }

        /// <summary>
        /// Only the last character picks the key, so "aU" and "U" give the same arrow; any letter
        /// other than U, D or L gives Right.
        /// </summary>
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
            // Clockwise order: each next index is the previous arrow turned a quarter to the
            // right.
            Keys[] arrows = { Keys.Up, Keys.Right, Keys.Down, Keys.Left };
            Vector3 before = LocalTrans;
            game.Hold(last);
            Update();
            game.Release();
            // The X and Z motion over one update with the last arrow held is the only measurement;
            // the other three arrows' motions are derived from it.
            Vector2 way = new Vector2(LocalTrans.X - before.X, LocalTrans.Z - before.Z);
            Vector2[] ways = new Vector2[4];
            // Starting at the last arrow's index, each next arrow gets the previous way turned
            // from (x, y) to (-y, x), wrapping past Left to Up. For example, if Up moved (0,
            // -0.05), Right gets (0.05, 0), Down (0, 0.05) and Left (-0.05, 0).
            for (int i = 0, k = Array.IndexOf(arrows, last); i < 4; i++, k = (k + 1) % 4, way = new Vector2(-way.Y, way.X))
                ways[k] = way;
            // Axis 0 is X and axis 1 is Z; the walk stops as soon as the stage leaves Play.
            for (int axis = 0; axis < 2 && Mode == "Play"; axis++)
            {
                Func<Vector2, float> along = v => axis == 0 ? v.X : v.Y;
                Func<float> offset = () => along(new Vector2(LocalTrans.X, LocalTrans.Z));
                // Picks the first arrow whose motion on this axis has the opposite sign to the
                // current offset, so holding it moves toward 0. The -1e-6 bound passes over arrows
                // that barely move along the axis. With an offset of 0.3, an arrow moving -0.05
                // gives a product of -0.015 and is chosen.
                int key = Array.FindIndex(ways, w => along(w) * offset() < -1e-6f);
                // No arrow qualifies when the offset is 0 or no arrow moves against it.
                if (key < 0) continue;
                game.Hold(arrows[key]);
                // The arrow is held until the player is within 0.02 of the middle or the stage
                // leaves Play, for at most 20 updates.
                UpdateUntil(() => Math.Abs(offset()) < 0.02f || Mode != "Play", 20);
                game.Release();
            }
            // Gives the mode up to two more updates to leave Play; the caller's assert checks the
            // result.
            UpdateUntil(() => Mode != "Play", 2);
        }

        /// <summary>
        /// Starts the stage, passes its opening, and plays its solution key by key: each key is held
        /// until the move starts and let go until it ends. Where no ball is to be placed, the player
        /// then walks to the middle of the goal.
        /// </summary>
        void Play(int level, int stage)
        {
            string name = "stage " + level + "-" + (stage + 1);
            // The record is set to 100 before play, so the final check can see it take the
            // solution's move count.
            MyGame.Instance.gameInfo.stepRecord[level][stage] = 100;
            TaskGame2.Instance.SetStage(level, stage);
            MySystem.Task.change(TaskGame2.Instance);
            Update();
            // The stage map's third line starts with the box count, and the ball count starts the
            // line after the box lines. With 2 boxes, map[2] begins "2" and the ball count is on
            // map[5].
            string[] map = StageInfo.stageList[level][stage].stageMap;
            int boxes = int.Parse(map[2].Split(' ')[0]);
            int balls = int.Parse(map[3 + boxes].Split(' ')[0]);
            Assert.Equal(boxes, ((System.Collections.IList)Get(TaskGame2.Instance, "boxes")).Count);
            Assert.Equal(balls, ((System.Collections.IList)Get(TaskGame2.Instance, "tamas")).Count);
            game.PassScript();

            string[] tokens = Solutions[level][stage].Split(' ');
            foreach (string token in tokens)
            {
                // A stage that left Play before this token fails here, with the stage's name in
                // the message.
                Assert.True(Mode == "Play", name + ": cleared before its last move");
                if (token[0] == 'a') game.Hold(Keys.Z, Arrow(token)); else game.Hold(Arrow(token));
                // Each key stays held only until the move starts, for up to 120 updates, and is
                // let go before the move's end is awaited, so one token makes one move.
                Assert.True(UpdateUntil(() => Moving, 120), name + ": no move on " + token);
                game.Release();
                Assert.True(UpdateUntil(() => !Moving, 200), name + ": move did not end");
                Update(10);
            }
            // A stage not cleared within 60 updates after the last move is taken as a goal that
            // needs the player near its middle. The player is walked there using the last token's
            // arrow.
            if (!UpdateUntil(() => Mode != "Play", 60))
                WalkToTheMiddle(Arrow(tokens[tokens.Length - 1]));
            Assert.True(Mode != "Play", name + " not cleared");
            // Each token counts as one step, both on the player and in the saved record.
            Assert.Equal(tokens.Length, (int)Get(Player, "step"));
            Assert.Equal(tokens.Length, MyGame.Instance.gameInfo.stepRecord[level][stage]);
        }

        [Fact]
        public void EveryStageIsClearedByItsRecordedSolution()
        {
            game.Do(() =>
            {
                // Levels run from 0 to LevelCount - 1, each with 10 stages; Play's asserts name
                // the stage that fails.
                for (int level = 0; level < TaskGame2.LevelCount; level++)
                {
                    for (int stage = 0; stage < 10; stage++)
                        Play(level, stage);
                }
            });
        }

        [Fact]
        public void ClearGoesOnToTheNextStageOfTheSameLevel()
        {
            game.Do(() =>
            {
                Play(0, 0);
                Assert.Equal("Clear", Mode);
                game.PassScript();
                // The stage fades out and the next one starts with its opening.
                Assert.True(UpdateUntil(() => Mode == "Play" && InScript, 100));
                // The displayed level stays 0 and the displayed index moves from 0 to 1.
                Assert.Equal(0, (int)Get(TaskGame2.Instance, "dispStageLevel"));
                Assert.Equal(1, (int)Get(TaskGame2.Instance, "dispStageIndex"));
            });
        }

        [Fact]
        public void TrialClearOfBeginnerTenRunsTheTrialEndAndReturnsToTheTitle()
        {
            game.Do(() =>
            {
                // Trial mode must be on here; the next test turns buying on only inside its own
                // try and turns it off in finally.
                Assert.True(Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode);
                Play(1, 9);
                Assert.Equal("ClearTrial", Mode);
                string last = null;
                // The callback keeps each script text, so last holds the final line, which must be
                // one of two message entries.
                game.PassScript(text => last = text);
                Assert.Contains(last, new[] { MessageTable.M["b10_e4"], MessageTable.M["B10_e4"] });
                Assert.True(UpdateUntil(() => game.CurrentTask == TaskTitle.Instance, 100));
            });
        }

        [Fact]
        public void BoughtClearsOfAdvancedAndSuperTenLeadToTheEnding()
        {
            game.Do(() =>
            {
                // Buying is switched on only here and off again in finally, so a failing assert
                // leaves later tests in trial mode.
                Microsoft.Xna.Framework.GamerServices.Guide.SetBoughtForTest(true);
                try
                {
                    foreach (int level in new[] { 3, 4 })
                    {
                        Play(level, 9);
                        Assert.Equal("AllClear", Mode);
                        // Only level 4's last stage marks the ending as an all-clear; level 3's
                        // reaches the same ending without it.
                        Assert.Equal(level == 4, TaskEnding.Instance.isAllClear);
                        game.PassScript();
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
