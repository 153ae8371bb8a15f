/*
 * Draws a string with a SpriteBatch anchored at its top-left, center, right edge or horizontal
 * center, optionally with a black outline. The aligned variants measure the unscaled string with
 * MeasureString and multiply by scale before offsetting, because DrawString gets a zero origin and
 * applies the scale itself. The outline variants draw black copies at small offsets first and the
 * colored text last, so the text sits on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Utility;

namespace MySystem
{
    class Text
    {
        static public void DrawString(SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color, float scale)
        {
            sb.DrawString(font, text, position, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }

        static public void DrawStringCenter(SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color, float scale)
        {
            Vector2 size = font.MeasureString(text);

            // The measured size is scaled before halving: text measuring 100x20 at scale 2 placed
            // at (400,300) gets its top-left at (300,280).
            Vector2 pos = position - size * scale * 0.5f;

            sb.DrawString(font, text, pos, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
        static public void DrawStringRight(SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color, float scale)
        {
            Vector2 size = font.MeasureString(text);

            // Only X moves, so position becomes the top-right corner and Y stays the top edge.
            Vector2 pos = position + new Vector2(-size.X * scale, 0);

            sb.DrawString(font, text, pos, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
        // 文字の周囲を文字色:=黒、の4文字で囲む
        static public void DrawStringCenterEdge(SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color, float scale)
        {
            // The outline is black but keeps the text color's alpha, so fading the text also fades
            // its edge.
            Color color2 = new Color((byte)0, (byte)0, (byte)0, color.A);
            DrawStringCenter(sb, font, text, position + new Vector2(1, 1), color2, scale);
            DrawStringCenter(sb, font, text, position + new Vector2(-1, 1), color2, scale);
            DrawStringCenter(sb, font, text, position + new Vector2(1, -1), color2, scale);
            DrawStringCenter(sb, font, text, position + new Vector2(-1, -1), color2, scale);
            DrawStringCenter(sb, font, text, position, color, scale);
        }
        static public void DrawStringCenterEdge2(SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color, float scale)
        {
            Color color2 = new Color((byte)0, (byte)0, (byte)0, color.A);
            float d = 2.0f;
            // The four diagonal offsets of (2,2) have length 2√2 ≈ 2.83, and the four axis offsets
            // use that same length, so all eight copies lie on a circle of radius 2√2 around the
            // text.
            float dd = d * FMath.Sqrt(2);
            Vector2[] pos = {
                                new Vector2(d, d),new Vector2(-d, d),new Vector2(d, -d),new Vector2(-d, -d),
                                new Vector2(dd, 0),new Vector2(0, dd),new Vector2(-dd, 0),new Vector2(0, -dd)
                            };
            foreach (Vector2 p in pos)
            {
                DrawStringCenter(sb, font, text, position + p, color2, scale);
            }
            for (int i = 0; i < 1; i++) DrawStringCenter(sb, font, text, position, color, scale);
        }
        /// <summary>
        /// Same four-copy outline as DrawStringCenterEdge, but position is the top-left corner and
        /// no measuring is done.
        /// </summary>
        static public void DrawStringEdge(SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color, float scale)
        {
            Color color2 = new Color((byte)0, (byte)0, (byte)0, color.A);
            sb.DrawString(font, text, position + new Vector2(1, 1), color2, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            sb.DrawString(font, text, position + new Vector2(-1, 1), color2, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            sb.DrawString(font, text, position + new Vector2(1, -1), color2, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            sb.DrawString(font, text, position + new Vector2(-1, -1), color2, 0, Vector2.Zero, scale, SpriteEffects.None, 0);

            sb.DrawString(font, text, position, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
        static public void DrawStringCenterX(SpriteBatch sb, SpriteFont font, string text, Vector2 position, Color color, float scale)
        {
            Vector2 size = font.MeasureString(text);

            Vector2 pos = position;
            // Centers only horizontally; Y remains the top edge of the text.
            pos.X -= size.X * scale * 0.5f;

            sb.DrawString(font, text, pos, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
    }
}
