/*
 * Reveals a multi-line message one character at a time and draws it over a balloon box, then adds
 * a blinking marker once all the text is out. Update advances the shared count and frame counters,
 * and DispAll jumps straight to the end. Draw reads count to decide how much of each line to show,
 * so text appears only after Update or DispAll has run.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Utility;

namespace Selmetro
{
    /// <summary>
    /// 吹き出しと、その中の文字
    /// </summary>
    public class Balloon
    {
        public string[] messages;
        public int orgX = 400;
        public int orgY = 110;
        public int width = 1400;
        public int count;
        public int frame;
        public bool isDispAll;
        public int wordCount;
        public Color balloonColor = new Color(240, 240, 240);

        public Balloon(string message)
        {
            // Lines come from splitting on '\n', so wordCount is the sum of the line lengths
            // without the newlines: "ab\ncd" gives two lines and a wordCount of 4.
            messages = message.Split('\n');
            frame = 0;
            count = 0;
            isDispAll = false;
            wordCount = 0;
            foreach (var m in messages)
                wordCount += m.Length;
        }

        public void Update()
        {
            // frame is post-incremented after the modulo test. In Japanese a character appears on
            // every even frame value (0, 2, 4...); otherwise one appears every frame. frame keeps
            // counting after the text is complete because Draw's blink depends on it.
            int framesPerChar = MyGame.Instance.isJapanese ? 2 : 1;
            if (frame++ % framesPerChar == 0 && count < wordCount)
            {
                count++;
                // A sound plays on every second revealed character, not on every one.
                if ((count & 1) == 0)
                {
                    MySystem.Sound.Instance.playSe("word");
                }
                // When wordCount is 0 this branch is never reached, so only DispAll marks an empty
                // message as complete.
                if (count == wordCount)
                {
                    isDispAll = true;
                }
            }
        }

        public void DispAll()
        {
            count = wordCount;
            isDispAll = true;
        }

        public void Draw(SpriteBatch sb)
        {
            SpriteFont font = MyGame.Instance.fonts["Anzu"];
            Color color = Color.Black;

            if (messages.Length == 0)
                return;

            int x = orgX;
            int y = orgY;

            int y2 = y;
            // A single line is pushed 96 pixels down; any other line count is pushed 48.
            if (messages.Length == 1)
                y2 += 48 * 2;
            else if (messages.Length == 2)
                y2 += 48;
            else
                y2 += 48;

            Menu.DrawBalloon(sb, x, y2, width, messages.Length, balloonColor);

            //2016/3/7 セリフは2倍角です
            float scale = ((MyGame.Instance.isJapanese) ? 2f : 1.7f);
            Vector2 position = new Vector2(x + 100, y2 + 16 * 4);
            int lineStart = 0;
            for (int i = 0; i < messages.Length; ++i)
            {
                // The test is strict less-than. With lines "abc" and "de" and count 4, the first
                // line is drawn whole (3 < 4) and lineStart becomes 3. The second line then shows
                // Substring(0, 1), which is "d", and the loop stops.
                if (messages[i].Length < this.count - lineStart)
                {
                    MySystem.Text.DrawString(sb, font, messages[i], position, color, scale);
                    lineStart += messages[i].Length;
                }
                else
                {
                    MySystem.Text.DrawString(sb, font, messages[i].Substring(0, this.count - lineStart), position, color, scale);
                    break;
                }
                position.Y += 48 * 2;
            }

            // (frame & 8) == 0 blinks the marker, 8 frames on and 8 off. The gray glyph is drawn 8
            // pixels right and down first, so the green one sits on it like a shadow.
            if (isDispAll && (frame & 8) == 0)
            {
                float py = y2 + messages.Length * (48 * 2 - 1) + 5;
                MySystem.Text.DrawString(sb, font, "┯", new Vector2(x + width - 40 - 100 * 1 + 15 + 8, py + 8), Color.Gray, scale);
                MySystem.Text.DrawString(sb, font, "┯", new Vector2(x + width - 40 - 100 * 1 + 15, py), Color.LightGreen, scale);
            }
        }
    }
}
