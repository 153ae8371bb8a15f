/*
 * Holds bilingual help labels, each with a fixed screen position and a color, and a static table
 * of twelve of them that is built once when the class is first used. Reading the word property
 * picks the Japanese or English text at that moment from the game's language flag, so changing
 * language needs no rebuild. Eight labels use the default near-white color; four get colors built
 * from Hsv values that differ only in hue.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Utility;
#endregion

namespace Selmetro
{
    public class HelpWord
    {
        public Vector2 position;
        public string wordJapanese;
        public string wordEnglish;
        public Color color;

        /// <summary>
        /// Reads MyGame.Instance on every access, so the game instance must exist before any label
        /// text is read.
        /// </summary>
        public string word
        {
            get
            {
                if (MyGame.Instance.isJapanese)
                    return wordJapanese;
                else
                    return wordEnglish;
            }
        }

        public HelpWord(int x, int y, string wordJapanese, string wordEnglish, Color color)
        {
            position = new Vector2(x, y);
            this.wordJapanese = wordJapanese;
            this.wordEnglish = wordEnglish;
            this.color = color;
        }

        /// <summary>
        /// Same as the full constructor, but fills in an opaque near-white color of (240, 240,
        /// 240).
        /// </summary>
        public HelpWord(int x, int y, string wordJapanese, string wordEnglish)
        {
            position = new Vector2(x, y);
            this.wordJapanese = wordJapanese;
            this.wordEnglish = wordEnglish;
            this.color = new Color(240, 240, 240);
        }

        /// <summary>
        /// Integer pixel coordinates become Vector2 positions. Some texts appear twice at different
        /// spots, such as MOVEMENT at (110, 460) and (300, 580).
        /// </summary>
        public static HelpWord[] helpWordList = new HelpWord[]
        {
            new HelpWord(110, 460, "移動", "MOVEMENT"),
            new HelpWord(300, 580, "移動", "MOVEMENT"),
            new HelpWord(350, 400, "アンドゥ", "UNDO"),
            new HelpWord(550, 400, "メニュー", "MENU"),
            new HelpWord(100, 250, "カメラ回転", "ROTATE CAMERA"),
            new HelpWord(800, 250, "カメラ回転", "ROTATE CAMERA"),
            new HelpWord(150, 150, "ズームアウト", "ZOOM OUT"),
            new HelpWord(750, 150, "ズームイン", "ZOOM IN"),
            new HelpWord(890, 520, "アクション切替", "CHANGE ACTION",
                new Hsv(0.4f, 0.5f, 1.0f).ToColor()),
            new HelpWord(920, 330, "ランダムアバター", "RANDOM AVATAR",
                new Hsv(0.1f, 0.5f, 1.0f).ToColor()),
            new HelpWord(820, 400, "自分のアバター", "PLAYER AVATAR",
                new Hsv(0.6f, 0.5f, 1.0f).ToColor()),
            new HelpWord(920, 460, "アイドルモーション", "GESTURE",
                new Hsv(0.0f, 0.5f, 1.0f).ToColor())
        };
    }
}
