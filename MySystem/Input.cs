/*
 * Polls the four gamepads once per frame and answers button queries from the stored states. Each
 * Update copies pads 0-3 into lastPad before reading new states, so the edge tests compare two
 * consecutive frames. Update also advances a per-button, per-pad hold counter that isAutoRepeat
 * reads. It also picks a player pad: while playerPadIndex is 4, the lowest-numbered pad showing
 * any input claims it, and a disconnect returns it to 4. OnChangePlayerPadIndex fires on either
 * change. Initialize must run before Update, because the hold counters have no rows until it does.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MySystem
{
    // --------------- ---------------
    // 入力制御
    // --------------- ---------------
    public class Input
    {
        /// <summary>
        /// Index 4 means no pad is claimed yet; the player members then read slot 4 of the state
        /// arrays, which Update never writes, so they see the arrays' default state.
        /// </summary>
        public int playerPadIndex = 4;                                          // 4 は未決定

        /// <summary>
        /// Five slots: 0-3 follow PlayerIndex, and slot 4 is the spare the unassigned player index
        /// points at.
        /// </summary>
        public GamePadState[] lastPad = new GamePadState[4 + 1];                // インデックス4 で作業用
        public GamePadState[] nowPad = new GamePadState[4 + 1];

        /// <summary>
        /// Row order here fixes the row order of autoRepeatFrame; isAutoRepeat finds the row with
        /// Array.IndexOf, so a button missing from this list gives -1 and cannot be queried.
        /// </summary>
        Buttons[] autoRepeatButtonList =
        {
              Buttons.Start
            , Buttons.Back
            , Buttons.A
            , Buttons.B
            , Buttons.X
            , Buttons.Y
            , Buttons.DPadDown
            , Buttons.DPadLeft
            , Buttons.DPadRight
            , Buttons.DPadUp
            , Buttons.LeftShoulder
            , Buttons.RightShoulder
            , Buttons.LeftStick
            , Buttons.RightStick
            , Buttons.LeftThumbstickDown
            , Buttons.LeftThumbstickLeft
            , Buttons.LeftThumbstickRight
            , Buttons.LeftThumbstickUp
            , Buttons.LeftTrigger
            , Buttons.RightThumbstickDown
            , Buttons.RightThumbstickLeft
            , Buttons.RightThumbstickRight
            , Buttons.RightThumbstickUp
            , Buttons.RightTrigger
        };
        /// <summary>
        /// Each row is an int[5] indexed by pad, added by Initialize, counting frames held, wrapped
        /// as shown in Update.
        /// </summary>
        List<int[]> autoRepeatFrame=new List<int[]>();      // ボタンごとに、パッド毎の押下フレーム数
        /// <summary>
        /// With 15 and 5, a held button repeats on its 15th held frame and then every 5 frames
        /// after.
        /// </summary>
        public int autoRepeatStartFrame = 15;                   // オートリピートを開始するタイミング
        public int autoRepeatRepeatFrame = 5;                   // リピートの速度

        public static readonly Input Instance = new Input();
        public Input() { }

        public ChangePlayerPadIndex OnChangePlayerPadIndex;

        // 初期化
        public void Initialize()
        {
            // オートリピートバッファを初期化
            foreach (var t in autoRepeatButtonList)
            {
                // One row per listed button, in list order; five columns, so column 4 also exists.
                autoRepeatFrame.Add( new int[5]);
            }
        }

        // --------------- ---------------
        // 更新
        // --------------- ---------------
        public void Update()
        {
            int p, bi;

            for (p = 0; p < 4; p++)
            {
                // Copy before polling so lastPad holds the previous frame; swapping these two
                // lines would make every edge test false.
                lastPad[p] = nowPad[p];
                nowPad[p] = GamePad.GetState((PlayerIndex)p);

                // オートリピートバッファの更新
                for (bi = 0; bi < autoRepeatFrame.Count; bi++)
                {
                    // isButtonDown reads nowPad, so this must follow the poll above.
                    if (isButtonDown(p,autoRepeatButtonList[bi]))
                    {
                        // Counts up while held; on reaching start + repeat (20 with defaults) it
                        // drops back to start (15), so it equals start once on the first pass and
                        // then every repeat frames: 15, 20, 25 and so on.
                        if (++autoRepeatFrame[bi][p] == autoRepeatStartFrame + autoRepeatRepeatFrame)
                            autoRepeatFrame[bi][p] = autoRepeatStartFrame;
                    }
                    else
                    {
                        // Any frame not held resets the count, so the next press waits the full
                        // start delay again.
                        autoRepeatFrame[bi][p] = 0;
                    }
                }
            }

            //プレイヤー 番号変更
            int oldPlayer = playerPadIndex;
            // Only while unassigned: the first pad in 0-3 order with input past isPadPressed's
            // 0.05 threshold becomes the player.
            if (playerPadIndex == 4)
            {
                for (p = 0; p < 4; p++)
                {
                    if (isPadPressed(nowPad[p]))
                    {
                        playerPadIndex = p;
                        break;
                    }
                }
            }
            else if (!nowPad[playerPadIndex].IsConnected)
            {
                // Losing the connection releases the player so another pad can claim it on a later
                // Update.
                playerPadIndex = 4;
            }
             
            // 変更通知
            if (oldPlayer != playerPadIndex && OnChangePlayerPadIndex != null)
                OnChangePlayerPadIndex();
        }
        // --------------- ---------------
        // ボタンの押しているか
        // --------------- ---------------
        bool isButtonDown(int i, Buttons b)
        {
            // Thumbstick directions are derived from the raw axes and count as pressed past half
            // deflection, e.g. Left.Y = -0.6 is LeftThumbstickDown; triggers and digital buttons
            // use the library's own test.
            switch (b)
            {
                case Buttons.LeftThumbstickDown:
                    return nowPad[i].ThumbSticks.Left.Y < -0.5f;
                case Buttons.LeftThumbstickUp:
                    return nowPad[i].ThumbSticks.Left.Y > 0.5f;
                case Buttons.LeftThumbstickLeft:
                    return nowPad[i].ThumbSticks.Left.X < -0.5f;
                case Buttons.LeftThumbstickRight:
                    return nowPad[i].ThumbSticks.Left.X > 0.5f;
                case Buttons.RightThumbstickDown:
                    return nowPad[i].ThumbSticks.Right.Y < -0.5f;
                case Buttons.RightThumbstickUp:
                    return nowPad[i].ThumbSticks.Right.Y > 0.5f;
                case Buttons.RightThumbstickLeft:
                    return nowPad[i].ThumbSticks.Right.X < -0.5f;
                case Buttons.RightThumbstickRight:
                    return nowPad[i].ThumbSticks.Right.X > 0.5f;
                default:
                    return nowPad[i].IsButtonDown(b);
            }
        }

        // --------------- ---------------
        //パッドの検査
        // --------------- ---------------
        static bool isPadPressed(GamePadState state)
        {
            // Any stick axis or trigger past 0.05, or any listed digital button, counts as
            // activity, a far lower threshold than isButtonDown's 0.5.
            if (Math.Abs(state.ThumbSticks.Left.X) > 0.05f)
                return true;
            if (Math.Abs(state.ThumbSticks.Left.Y) > 0.05f)
                return true;
            if (Math.Abs(state.ThumbSticks.Right.X) > 0.05f)
                return true;
            if (Math.Abs(state.ThumbSticks.Right.Y) > 0.05f)
                return true;

            if (state.Triggers.Left > 0.05f)
                return true;
            if (state.Triggers.Right > 0.05f)
                return true;
            if (state.IsButtonDown(Buttons.DPadUp))
                return true;
            if (state.IsButtonDown(Buttons.DPadDown))
                return true;
            if (state.IsButtonDown(Buttons.DPadLeft))
                return true;
            if (state.IsButtonDown(Buttons.DPadRight))
                return true;
            if (state.IsButtonDown(Buttons.A))
                return true;
            if (state.IsButtonDown(Buttons.B))
                return true;
            if (state.IsButtonDown(Buttons.X))
                return true;
            if (state.IsButtonDown(Buttons.Y))
                return true;
            if (state.IsButtonDown(Buttons.LeftShoulder))
                return true;
            if (state.IsButtonDown(Buttons.RightShoulder))
                return true;
            if (state.IsButtonDown(Buttons.LeftStick))
                return true;
            if (state.IsButtonDown(Buttons.RightStick))
                return true;
            if (state.IsButtonDown(Buttons.Start))
                return true;
            if (state.IsButtonDown(Buttons.Back))
                return true;
            return false;
        }

        // --------------- ---------------
        // ボタンが押されたか
        // --------------- ---------------
        public bool isTrigger(Buttons button, int padIndex)
        {
            // True only on the first frame of a press; uses the library's IsButtonDown, not the
            // ±0.5 stick mapping.
            return (nowPad[padIndex].IsButtonDown(button) && lastPad[padIndex].IsButtonUp(button));
        }

        // --------------- ---------------
        // ボタンが離されたか
        // --------------- ---------------
        public bool isReleaseTrigger(Buttons button, int padIndex)
        {
            // True only on the first frame after a release.
            return (nowPad[padIndex].IsButtonUp(button) && lastPad[padIndex].IsButtonDown(button));
        }

        // --------------- ---------------
        // ボタンを押しているか
        // --------------- ---------------
        public bool isPress(Buttons button, int padIndex)
        {
            return nowPad[padIndex].IsButtonDown(button);
        }

        // --------------- ---------------
        // オートリピート取得
        // --------------- ---------------
        public bool isAutoRepeat(Buttons button, int padIndex)
        {
            //ボタンを変換 
            var bi = Array.IndexOf(autoRepeatButtonList, button);
            //オートリピートバッファがオートリピート開始フレームならばオートリピート
            return (autoRepeatFrame[bi][padIndex] == autoRepeatStartFrame);
        }

        // --------------- --------------- 
        // プレイヤー用
        // --------------- ---------------
        public GamePadState playerNowPad
        {
            // With no player claimed this reads slot 4, the never-updated spare.
            get { return nowPad[playerPadIndex]; }
        }
        public GamePadState playerLastPad
        {
            get { return lastPad[playerPadIndex]; }
        }
        /// <summary>
        /// The one-argument overloads forward playerPadIndex; while it is 4, the edge tests compare
        /// the same untouched slot and stay false, and isAutoRepeat reads column 4, which Update
        /// never counts.
        /// </summary>
        public bool isTrigger(Buttons button)
        {
            return isTrigger(button, playerPadIndex);
        }
        public bool isReleaseTrigger(Buttons button)
        {
            return isReleaseTrigger(button, playerPadIndex);
        }
        public bool isPress(Buttons button)
        {
            return isPress(button, playerPadIndex);
        }
        public bool isAutoRepeat(Buttons button)
        {
            return isAutoRepeat(button, playerPadIndex);
        }
    }
}
