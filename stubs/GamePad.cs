// Stand-in for the Xbox 360 controller: Input.cs reads GamePad.GetState, and this class in its
// namespace answers it. A connected real pad is read through MonoGame; while none is, pad one
// comes from the keyboard (keys in README.md).
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MySystem
{
    public static class GamePad
    {
        /// <summary>
        /// Where the keyboard is read; a test may hand in its own keys.
        /// </summary>
        public static Func<KeyboardState> ReadKeyboard = Keyboard.GetState;

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            GamePadState real = Microsoft.Xna.Framework.Input.GamePad.GetState(playerIndex);
            if (real.IsConnected || playerIndex != PlayerIndex.One) return real;

            KeyboardState k = ReadKeyboard();
            Buttons buttons = 0;
            if (k.IsKeyDown(Keys.Z)) buttons |= Buttons.A;
            if (k.IsKeyDown(Keys.X)) buttons |= Buttons.B;
            if (k.IsKeyDown(Keys.C)) buttons |= Buttons.X;
            if (k.IsKeyDown(Keys.V)) buttons |= Buttons.Y;
            if (k.IsKeyDown(Keys.Enter)) buttons |= Buttons.Start;
            if (k.IsKeyDown(Keys.Back)) buttons |= Buttons.Back;
            if (k.IsKeyDown(Keys.Q)) buttons |= Buttons.LeftShoulder;
            if (k.IsKeyDown(Keys.W)) buttons |= Buttons.RightShoulder;
            if (k.IsKeyDown(Keys.A)) buttons |= Buttons.LeftTrigger;
            if (k.IsKeyDown(Keys.S)) buttons |= Buttons.RightTrigger;
            if (k.IsKeyDown(Keys.Up)) buttons |= Buttons.DPadUp;
            if (k.IsKeyDown(Keys.Down)) buttons |= Buttons.DPadDown;
            if (k.IsKeyDown(Keys.Left)) buttons |= Buttons.DPadLeft;
            if (k.IsKeyDown(Keys.Right)) buttons |= Buttons.DPadRight;

            Vector2 left = Direction(k, Keys.Up, Keys.Down, Keys.Left, Keys.Right);
            Vector2 right = Direction(k, Keys.I, Keys.K, Keys.J, Keys.L);
            float leftTrigger = k.IsKeyDown(Keys.A) ? 1 : 0;
            float rightTrigger = k.IsKeyDown(Keys.S) ? 1 : 0;
            return new GamePadState(left, right, leftTrigger, rightTrigger, buttons);
        }

        static Vector2 Direction(KeyboardState k, Keys up, Keys down, Keys left, Keys right)
        {
            return new Vector2((k.IsKeyDown(right) ? 1 : 0) - (k.IsKeyDown(left) ? 1 : 0),
                               (k.IsKeyDown(up) ? 1 : 0) - (k.IsKeyDown(down) ? 1 : 0));
        }
    }
}
