/*
 * Static helpers draw menu boxes, text and full screens with a SpriteBatch, taking textures, fonts
 * and screen size from MyGame.Instance and strings from MessageTable. DrawMenu builds its box on
 * DrawNineTile and lays items on a 75-pixel row grid that DrawMenuText also follows. The saving
 * and storage screens reuse DrawMenu with cursor -1 and a single item.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Selmetro
{
	class Menu
	{
		public static void DrawBalloon(SpriteBatch sb, int x, int y, int width, int lines, Color color)
		{
			// The texture is cut into a 900-wide left slice and a right slice of width-900 columns
			// ending at column 1024: width 1000 takes columns 924 to 1023. Lines selects the
			// height; values other than 1, 2 or 3 draw nothing.
			Rectangle leftStrip = new Rectangle(0, 0, 900, 384);
			Rectangle rightStrip = new Rectangle(1024 - (width - 900), 0, width - 900, 384);
			// One line keeps rows 0-99 and stacks rows 199-383 at y+100, 285 pixels tall, leaving
			// out the middle rows.
			if (lines == 1)
			{
				leftStrip.Height = rightStrip.Height = 100;
				sb.Draw(MyGame.Instance.textureBalloon, new Vector2(x, y), leftStrip, color);
				sb.Draw(MyGame.Instance.textureBalloon, new Vector2(x + 900, y), rightStrip, color);
				leftStrip.Y = rightStrip.Y = 199;
				leftStrip.Height = rightStrip.Height = 185;
				sb.Draw(MyGame.Instance.textureBalloon, new Vector2(x, y + 100), leftStrip, color);
				sb.Draw(MyGame.Instance.textureBalloon, new Vector2(x + 900, y + 100), rightStrip, color);
			}
			else if (lines == 2)
			{
				sb.Draw(MyGame.Instance.textureBalloon, new Vector2(x, y), leftStrip, color);
				sb.Draw(MyGame.Instance.textureBalloon, new Vector2(x + 900, y), rightStrip, color);
			}
			else if (lines == 3)
			{
				// Three lines draw rows 0-199, then rows 104-383 at y+200, 480 pixels tall, so
				// rows 104-199 appear twice.
				leftStrip.Height = rightStrip.Height = 200;
				sb.Draw(MyGame.Instance.textureBalloon, new Vector2(x, y), leftStrip, color);
				sb.Draw(MyGame.Instance.textureBalloon, new Vector2(x + 900, y), rightStrip, color);
				leftStrip.Y = rightStrip.Y = 104;
				leftStrip.Height = rightStrip.Height = 280;
				sb.Draw(MyGame.Instance.textureBalloon, new Vector2(x, y + 200), leftStrip, color);
				sb.Draw(MyGame.Instance.textureBalloon, new Vector2(x + 900, y + 200), rightStrip, color);
			}
		}

		public static void DrawNineTile(SpriteBatch sb, int x, int y, int width, int height, Color color)
		{
			// Source layout has 95-pixel corners at 0 and 97, with 2-pixel strips at 96 stretched
			// to fill the edges and the center. Width or height below 190 gives negative middle
			// sizes; width 400 stretches the middle to 210.
			Texture2D tex = MyGame.Instance.textureNineTile;
			sb.Draw(tex, new Vector2(x, y), new Rectangle(0, 0, 95, 95), color);
			sb.Draw(tex, new Rectangle(x + 95, y, width - 190, 95), new Rectangle(96, 0, 2, 95), color);
			sb.Draw(tex, new Vector2(x + width - 95, y), new Rectangle(97, 0, 95, 95), color);
			sb.Draw(tex, new Rectangle(x, y + 95, 95, height - 190), new Rectangle(0, 96, 95, 2), color);
			sb.Draw(tex, new Rectangle(x + 95, y + 95, width - 190, height - 190), new Rectangle(96, 96, 2, 2), color);
			sb.Draw(tex, new Rectangle(x + width - 95, y + 95, 95, height - 190), new Rectangle(97, 96, 95, 2), color);
			sb.Draw(tex, new Vector2(x, y + height - 95), new Rectangle(0, 97, 95, 95), color);
			sb.Draw(tex, new Rectangle(x + 95, y + height - 95, width - 190, 95), new Rectangle(96, 97, 2, 95), color);
			sb.Draw(tex, new Vector2(x + width - 95, y + height - 95), new Rectangle(97, 97, 95, 95), color);
		}

		/// <summary>
		/// Swaps ASCII digits and '-' for their full-width forms and leaves other characters as
		/// they are: "12-3" becomes "１２－３".
		/// </summary>
		public static string NumberToZenkaku(String number)
		{
			String retString = "";
			char c;
			foreach (char ch in number)
			{
				c = ch;

				switch (c)
				{
					case '0':
						c = '０';
						break;
					case '1':
						c = '１';
						break;
					case '2':
						c = '２';
						break;
					case '3':
						c = '３';
						break;
					case '4':
						c = '４';
						break;
					case '5':
						c = '５';
						break;
					case '6':
						c = '６';
						break;
					case '7':
						c = '７';
						break;
					case '8':
						c = '８';
						break;
					case '9':
						c = '９';
						break;
					case '-':
						c = '－';
						break;
				}
				retString += c;
			}
			return retString;
		}

		/// <summary>
		/// Row pitch and top/bottom padding shared by DrawMenu and DrawMenuText.
		/// </summary>
		static int lineHeight = 75;
		static int topBlank = 50;

		public static void DrawMenu(SpriteBatch sb, String[] items, int x, int y, int menuCursor, float phase, int width)
		{
			// フォント
			SpriteFont normalFont = MyGame.Instance.fonts["Anzu"];

			//面を描く
			int height = topBlank * 2 + items.Length * lineHeight;
			// Box height is both paddings plus one row per item: three items give 100 + 225 = 325.
			DrawNineTile(sb, x, y, width, height, new Color(240, 240, 240));

			//文字を描く
			int lineY = y + topBlank;
			foreach (String s in items)
			{
				MySystem.Text.DrawString(sb, normalFont, s, new Vector2(x + 125, lineY), Color.Black,2.0f);
				lineY += lineHeight;
			}
			//カーソルを描く
			if(menuCursor>=0){
				// The cursor sways sideways around an x offset of 40, with the sine scaled by 10
				// and driven by phase. It is drawn gray, then pink 8 pixels up and left, on the
				// row at menuCursor; a negative cursor skips it.
				float cursorOffset = Utility.FMath.Sin((int)(phase * 65536)) * 10 + 40;
				MySystem.Text.DrawString(sb, normalFont, MessageTable.menuCursor, new Vector2(x+ cursorOffset, y + topBlank + menuCursor * lineHeight), Color.Gray, 2.0f);
				MySystem.Text.DrawString(sb, normalFont, MessageTable.menuCursor, new Vector2(x+cursorOffset-8, y + topBlank + menuCursor * lineHeight-8), Color.Pink, 2.0f);
			}
		}

		public static void DrawMenuText(SpriteBatch sb, String text, int x, int y, int line, Color color)
		{
			// フォント
			SpriteFont normalFont = MyGame.Instance.fonts["Anzu"];
			//文字を描く
			MySystem.Text.DrawString(sb, normalFont, text, new Vector2(x+40, y+ topBlank + line * lineHeight), color, 2.0f);
		}

		public static void DrawCredits(SpriteBatch sb)
		{
			// フォント
			SpriteFont normalFont = MyGame.Instance.fonts["Anzu"];
			Color normalColor = new Color(240, 240, 240);
			
			//アプリ名
			float x = MyGame.Instance.backBufferWidth / 2;
			float xOffset = 50;
			float outline = 8;
			float y = 240;
			// Each text is drawn first offset by 8 in half-transparent black, then in place.
			MySystem.Text.DrawStringCenter(sb, normalFont, MessageTable.credits, new Vector2(x + outline, y + outline), new Color(0f, 0f, 0f, 0.5f), 2.0f);
			MySystem.Text.DrawStringCenter(sb, normalFont, MessageTable.credits, new Vector2(x, y), normalColor, 2.0f);

			// 役割と名前
			for (int i = 0; i < MessageTable.creditsRole.Length; i++)
			{
				// Rows are 140 apart starting at y 340; only row i == 3 gets 70 extra.
				y = 340 + 140 * i;
				if (i == 3) y += 70;
				string[] role = MessageTable.creditsRole[i].Split('\n');
				for(int j=0;j<role.Length;j++){
					// A two-line role is split around its row, at offsets -27.5 and +27.5.
					float yOffset = (role.Length == 1) ? 0 : (j-0.5f) * 55;
					MySystem.Text.DrawStringRight(sb, normalFont, role[j], new Vector2(x - xOffset + outline, y + yOffset + outline), new Color(0f, 0f, 0f, 0.5f), 2.0f);
					MySystem.Text.DrawStringRight(sb, normalFont, role[j], new Vector2(x - xOffset, y + yOffset), normalColor, 2.0f);
				}
				
				// Names are left-aligned 50 right of center, facing the right-aligned roles;
				// creditsName is indexed with the same i, so it needs at least as many entries as
				// creditsRole.
				MySystem.Text.DrawString(sb, normalFont, MessageTable.creditsName[i], new Vector2(x + xOffset + outline, y + outline), new Color(0f, 0f, 0f, 0.5f), 2.0f);
				MySystem.Text.DrawString(sb, normalFont, MessageTable.creditsName[i], new Vector2(x + xOffset, y), normalColor, 2.0f);
			}
		}

		public static void DrawHelp(SpriteBatch sb)
		{
			// フォント
			SpriteFont font = MyGame.Instance.fonts["Anzu"];
			Color normalColor = new Color(240, 240, 240);
			
			//bg
			sb.Draw(MyGame.Instance.texture1x1white, new Rectangle(0, 0, MyGame.Instance.backBufferWidth, MyGame.Instance.backBufferHeight), new Color(0f, 0f, 0f, 0.5f));
			
			//タイトル
			MySystem.Text.DrawStringCenterEdge(sb, font, MessageTable.help, new Vector2(MyGame.Instance.backBufferWidth / 2, 250), normalColor, 2.0f);

			//コントローラー
			float texSize = 1.75f;
			// Centers the controller image scaled by 1.75; help word positions are added to its
			// top-left without that scale.
			int texX = (int)((MyGame.Instance.backBufferWidth - MyGame.Instance.textureController.Width * texSize) / 2);
			int texY = 200;
			Vector2 basePos = new Vector2(texX, texY);
			sb.Draw(MyGame.Instance.textureController, new Rectangle(texX,texY,(int)(MyGame.Instance.textureController.Width*texSize),(int)(MyGame.Instance.textureController.Height*texSize)), Color.White);
			foreach (HelpWord h in HelpWord.helpWordList)
			{
				MySystem.Text.DrawStringCenterEdge(sb, font, h.word, basePos + h.position,h.color,1.5f);
			}
		}

		public static void DrawNowSaving(SpriteBatch sb)
		{
			// Both languages end the box at x 1760: 1200 + 560 or 1100 + 660.
			var x = MyGame.Instance.isJapanese ? 1200 : 1100;
			var messageSize = MyGame.Instance.isJapanese ? 560 : 660;
			DrawMenu(sb, new string[] { MessageTable.storageSaving }, x, 900 - 100, -1, 0, messageSize);
		}

		public static void DrawSelectedStorage(SpriteBatch sb)
		{
			// A 1250-wide box centered horizontally at y 150.
			DrawMenu(sb, new string[] { MessageTable.storageNotSelected }, (MyGame.Instance.backBufferWidth - 1250)/2, 150, -1, 0,1250);
		}
	}
}
