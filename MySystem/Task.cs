/*
 * Runs one active task at a time through static entry points that forward each frame phase to the
 * current task's virtual hooks. A call to change only records the requested task. The next update
 * call performs the switch: it disposes the old task, initializes the new one and refreshes every
 * signed-in gamer's presence mode, then runs Update. initialize must be called before any other
 * static method, because they all dereference CurrentTask.
 */
using Microsoft.Xna.Framework.GamerServices;

namespace MySystem
{
    public abstract class Task
    {
        static Task CurrentTask;
        static Task NextTask;

        public static void initialize(Task initialTask)
        {
            CurrentTask = initialTask;
            NextTask = null;
            CurrentTask.Initialize();
        }

        public static void update()
        {
            // A switch waits until here, so the old task still gets this frame's remaining draw
            // calls; if change is called twice before update, only the last request is kept.
            if( NextTask != null )
            {
                CurrentTask.Dispose();
                CurrentTask = NextTask;
                NextTask = null;
                CurrentTask.Initialize();

                // 状態が変わるので、Presence 設定も再確認する
                foreach( SignedInGamer gamer in Gamer.SignedInGamers )
                {
                    gamer.Presence.PresenceMode = CurrentTask.gamerPresenceMode(gamer);
                }
            }
            CurrentTask.Update();
        }

        public static void draw()
        {
            CurrentTask.Draw();
        }
        public static void preDraw()
        {
            CurrentTask.PreDraw();
        }
        public static void postDrawInFrame()   // ポーズ画面もフレームレート制限も関係なく、毎フレーム呼ばれる
        {
            CurrentTask.PostDrawInFrame();
        }
        public static void postDraw()
        {
            CurrentTask.PostDraw();
        }

        /// <summary>
        /// Nothing switches yet; update picks this up at the start of its next call.
        /// </summary>
        public static void change(Task nextTask)
        {
            NextTask = nextTask;
        }
        /// <summary>
        /// Public and not called by the static dispatcher, unlike the protected hooks.
        /// </summary>
        public virtual void LoadContent()
        {
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void Dispose() // XNAリソース以外の明示的破棄処理
        {
        }

        protected virtual void Update()
        {
        }

        protected virtual void Draw()
        {
        }
        protected virtual void PreDraw()
        {
        }
        protected virtual void PostDrawInFrame() // ポーズ画面もフレームレート制限も関係なく、毎フレーム呼ばれる
        {
        }
        protected virtual void PostDraw()
        {
        }

        // タスク別、プレゼンスモード設定
        protected virtual GamerPresenceMode gamerPresenceMode(SignedInGamer signedInGamer)
        {
            // Tasks that do not override this report no presence.
            return GamerPresenceMode.None;
        }
    }
}
