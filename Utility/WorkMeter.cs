/*
 * Draws a frame-time bar. Callers mark points in a frame with Add, and each stretch between
 * consecutive marks is drawn in the later mark's colour, scaled so the full bar width equals one
 * frame at TargetFps. Laps is double-buffered by page: Clear swaps pages and empties the new one,
 * so Draw shows the other page's marks while the current page fills. LoadContent must run first to
 * create the texture, sprite batch, lists and running stopwatch.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

#pragma warning disable 1591 // 警告 CS1591 を無効にします。

namespace Utility
{
  public class WorkMeter
  {
    public static readonly WorkMeter Instance = new WorkMeter();

    private GraphicsDevice device;

    private Texture2D WhiteTex;
    private SpriteBatch spriteBatch;

    public Rectangle DisplayArea;
    public int Alpha;
    public int TargetFps;

    private int page;

    class Lap
    {
      public long TickCount;
      public Color Color;

      public Lap(long tickCount, Color color)
      {
        TickCount = tickCount;
        Color = color;
      }
    }
    private List<Lap>[] Laps = new List<Lap>[2];

    Stopwatch stopwatch;

    public void LoadContent(GraphicsDevice device, ContentManager content)
    {
      this.device = device;
      WhiteTex = new Texture2D(device, 1, 1, false, SurfaceFormat.Alpha8);
      WhiteTex.SetData(new byte[] { 255 });

      spriteBatch = new SpriteBatch(device);

      // For a 1280x720 back buffer, the bar is 896 wide starting at x 192 and y 648, and it is 16
      // pixels tall.
      int barWidth = device.PresentationParameters.BackBufferWidth * 7 / 10;
      int cx = (device.PresentationParameters.BackBufferWidth - barWidth) / 2;
      int cy = device.PresentationParameters.BackBufferHeight * 9 / 10;
      DisplayArea = new Rectangle(cx, cy, barWidth, 16);

      Alpha = 128;
      TargetFps = 60;

      for (int i = 0; i < 2; i++)
      {
        Laps[i] = new List<Lap>();
      }
      page = 0;

      // Lap mode
      stopwatch = new Stopwatch();
      stopwatch.Start();
    }

    public void Clear()
    {
      page = 1 - page;
      Laps[page].Clear();
    }

    public void Add(Color color)
    {
      Laps[page].Add(new Lap(stopwatch.ElapsedTicks, color));
    }

    public void Draw()
    {
      spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
      for (int i = 0; i <= 10; i++)
      {
        spriteBatch.Draw(WhiteTex, new Rectangle(DisplayArea.Left + DisplayArea.Width * i / 10, DisplayArea.Top - 4, 1, 4 + DisplayArea.Height + 4), new Color((byte)192, (byte)192, (byte)192, (byte)Alpha));
      }

      spriteBatch.Draw(WhiteTex, DisplayArea, new Color(0, 0, 0, 16));


      int left = 0;
      // Entry 0 only supplies the start time; each later mark draws from the previous right edge
      // to its own.
      for (int i = 1; i < Laps[1 - page].Count; i++)
      {
        Lap lap = Laps[1 - page][i];
        long tickCount = lap.TickCount - Laps[1 - page][0].TickCount;
        // The arithmetic runs in long before the cast. With TargetFps 60 and 1/120 s since the
        // first mark, the ratio is one half, so right is half of DisplayArea.Width.
        int right = (int)(DisplayArea.Width * tickCount * TargetFps / Stopwatch.Frequency);
        // The mark colour's alpha sets a vertical offset, not transparency: 255 keeps the segment
        // at the bar's top, and lower values raise it by 255 - A pixels; the drawn alpha comes
        // from Alpha.
        spriteBatch.Draw(WhiteTex, new Rectangle(DisplayArea.Left + left, DisplayArea.Top + lap.Color.A - 255, right - left, 16), new Color(lap.Color.R, lap.Color.G, lap.Color.B, (byte)Alpha));
        left = right;
      }

      spriteBatch.End();

    }
  }
}
