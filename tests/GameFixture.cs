// Starts one MyGame (under Xvfb on CI) on a thread of its own, where every GL call must run, and
// steps it update by update for the tests of the "Game" collection. Keys reach the game through
// the controller stand-in, as a player's would.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Selmetro;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selmetro.Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    public sealed class GameFixture : IDisposable
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        public readonly string StorageFolder = Path.Combine(Path.GetTempPath(), "selmetro-test-" + Guid.NewGuid());
        public MyGame Game;
        readonly Thread thread;
        /// <summary>The tasks that the start ran, in order, up to the title.</summary>
        public readonly List<MySystem.Task> StartTasks = new List<MySystem.Task>();

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("ALSOFT_DRIVERS", "null");
            Environment.SetEnvironmentVariable("SELMETRO_STORAGE", StorageFolder);
            thread = new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); });
            thread.IsBackground = true;
            thread.Start();
            Release();
            Do(() => { Game = new MyGame(); Game.InactiveSleepTime = TimeSpan.Zero; Game.RunOneFrame(); });
            bool started = StepUntil(() =>
            {
                if (StartTasks.Count == 0 || StartTasks[StartTasks.Count - 1] != CurrentTask) StartTasks.Add(CurrentTask);
                return CurrentTask == TaskTitle.Instance;
            }, 5000);
            if (!started) throw new InvalidOperationException("The start never reached the title: " + string.Join(", ", StartTasks));
        }

        static readonly FieldInfo accumulatedTime = typeof(Microsoft.Xna.Framework.Game).GetField("_accumulatedElapsedTime", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo previousTicks = typeof(Microsoft.Xna.Framework.Game).GetField("_previousTicks", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo gameTimer = typeof(Microsoft.Xna.Framework.Game).GetField("_gameTimer", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// One update of the game's own fixed time step, however slow the machine draws: MonoGame's
        /// clock is given exactly one step, so keys held for a frame are seen by exactly that update.
        /// </summary>
        void RunOneUpdate(bool draw)
        {
            previousTicks.SetValue(Game, ((Stopwatch)gameTimer.GetValue(Game)).Elapsed.Ticks);
            accumulatedTime.SetValue(Game, Game.TargetElapsedTime);
            if (!draw) Game.SuppressDraw();
            Game.RunOneFrame();
        }

        /// <summary>Runs the action on the game's thread and waits for it.</summary>
        public void Do(Action action)
        {
            if (Thread.CurrentThread == thread) { action(); return; }
            Exception error = null;
            var done = new ManualResetEventSlim();
            work.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
            done.Wait();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public T Do<T>(Func<T> func)
        {
            T result = default(T);
            Do(() => { result = func(); });
            return result;
        }

        /// <summary>Runs this many updates, one a frame.</summary>
        public void Step(int updates, bool draw = true)
        {
            StepUntil(() => false, updates, draw);
        }

        /// <summary>
        /// Runs updates until the condition holds; false if it never did within the updates. Only
        /// every eighth frame is drawn, or none when draw is false, which keeps long waits short.
        /// </summary>
        public bool StepUntil(Func<bool> condition, int maxUpdates, bool draw = true)
        {
            return Do(() =>
            {
                for (int i = 0; i < maxUpdates; i++)
                {
                    if (condition()) return true;
                    RunOneUpdate(draw && (i & 7) == 7);
                }
                return condition();
            });
        }

        public void Hold(params Keys[] keys)
        {
            var state = new KeyboardState(keys);
            MySystem.GamePad.ReadKeyboard = () => state;
        }

        public void Release() { Hold(); }

        /// <summary>Presses the keys for one update and lets them go for the next.</summary>
        public void Press(params Keys[] keys)
        {
            Hold(keys);
            Step(1);
            Release();
            Step(1);
        }

        /// <summary>
        /// Presses A through the guide's script of TaskGame2's stage, calling back with each balloon
        /// shown, until the script has ended.
        /// </summary>
        public void PassScript(Action<string> onBalloon = null)
        {
            Do(() =>
            {
                Func<bool> inScript = () => Field<object>(TaskGame2.Instance, "script") != null;
                for (int i = 0; i < 400 && inScript(); i++)
                {
                    if (onBalloon != null && MyGame.Instance.naviBalloon != null)
                        onBalloon(string.Join("\n", MyGame.Instance.naviBalloon.messages));
                    Press(Keys.Z);
                }
                Assert.False(inScript());
            });
        }

        /// <summary>The task that the game runs now.</summary>
        public MySystem.Task CurrentTask
        {
            get { return (MySystem.Task)typeof(MySystem.Task).GetField("CurrentTask", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null); }
        }

        /// <summary>A private field of one of the game's objects (or of its type, when static).</summary>
        public static T Field<T>(object target, string name)
        {
            var type = target as Type ?? target.GetType();
            var field = type.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
            return (T)field.GetValue(target is Type ? null : target);
        }

        public void Dispose()
        {
            // The game is left to end with the test process: SDL's shutdown can hang under Xvfb.
            work.CompleteAdding();
            if (Directory.Exists(StorageFolder)) Directory.Delete(StorageFolder, true);
        }
    }
}
