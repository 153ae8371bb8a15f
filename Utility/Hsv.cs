/*
 * Holds a colour as hue, saturation and value, each meant to lie in 0..1 with hue as a fraction of
 * a full turn, and converts it from and to a byte Color or a 0..1 Vector3. The Color constructor
 * takes the hue from whichever channel is largest, the saturation from the channel spread over the
 * maximum, and the value from the maximum over 255. ToColor clamps the fields in place before
 * converting; ToVector3 uses them as they stand.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#pragma warning disable 1591 // 警告 CS1591 を無効にします。

namespace Utility
{
  public class Hsv
  {
    public float H;
    public float S;
    public float V;

    public Hsv(float h, float s, float v)
    {
      this.H = h;
      this.S = s;
      this.V = v;
    }

    public Hsv(Color c)
    {
      int max = Max(c.R, c.G, c.B);
      int min = Min(c.R, c.G, c.B);
      int d = max - min;
      // Equal channels have no defined hue, so grey, black and white all get 0.
      if (d == 0)
      {
        H = 0;
      }
      else if (c.G == max)
      {
        H = (float)(c.B - c.R) / (6.0f * d) + 1.0f / 3.0f;
      }
      else if (c.B == max)
      {
        H = (float)(c.R - c.G) / (6.0f * d) + 2.0f / 3.0f;
      }
      else if (c.G < c.B)
      {
        // Red is largest here, and blue above green puts the hue just below 1 instead of negative;
        // (255, 0, 51) gives -51/1530 + 1 = 0.9667.
        H = (float)(c.G - c.B) / (6.0f * d) + 1.0f;
      }
      else
      {
        H = (float)(c.G - c.B) / (6.0f * d);
      }

      if (max == 0)
      {
        S = 0;
      }
      else
      {
        S = (float)d / max;
      }

      V = (float)max / 255;
    }


    public static Hsv FromColor(Color c)
    {
      return new Hsv(c);
    }

    public static Color ToColor(float h, float s, float v)
    {
      return new Hsv(h, s, v).ToColor();
    }

    private static int Max(int a, int b, int c)
    {
      return Math.Max(Math.Max(a, b), c);
    }

    private static int Min(int a, int b, int c)
    {
      return Math.Min(Math.Min(a, b), c);
    }

    public Color ToColor()
    {
      // The clamping writes back to H, S and V, so calling ToColor changes this object.
      if (H < 0)
      {
        H = 0;
      }
      else if (H > 1)
      {
        H = 1;
      }
      if (S < 0)
      {
        S = 0;
      }
      else if (S > 1)
      {
        S = 1;
      }
      if (V < 0)
      {
        V = 0;
      }
      else if (V > 1)
      {
        V = 1;
      }




      float r, g, b;

      // Six sectors of 1/6 each: i picks the sector and f the position inside it. H = 0.5 gives i
      // = 3, f = 0, which is cyan. H = 1 gives i = 6, which falls to default and yields red, the
      // same as 0.
      int i = (int)Math.Floor(H * 6);
      float f = H * 6 - i;
      switch (i)
      {
        case 0:
        default:
          r = 1;
          g = f;
          b = 0;
          break;
        case 1:
          r = 1 - f;
          g = 1;
          b = 0;
          break;
        case 2:
          r = 0;
          g = 1;
          b = f;
          break;
        case 3:
          r = 0;
          g = 1 - f;
          b = 1;
          break;
        case 4:
          r = f;
          g = 0;
          b = 1;
          break;
        case 5:
          r = 1;
          g = 0;
          b = 1 - f;
          break;
      }


      // Each channel is pulled toward white by 1 - S, then scaled by V; for S = 0.5, V = 1 and a
      // channel of 0, the result is 0.5 * 255 = 127.5, truncated to 127.
      float i2 = 1 - S;
      int r2 = (int)((i2 + r * S) * V * 255);
      int g2 = (int)((i2 + g * S) * V * 255);
      int b2 = (int)((i2 + b * S) * V * 255);

      if (r2 > 255)
      {
        r2 = 255;
      }
      if (g2 > 255)
      {
        g2 = 255;
      }
      if (b2 > 255)
      {
        b2 = 255;
      }

      return new Color((byte)r2, (byte)g2, (byte)b2);
    }

    public Vector3 ToVector3()
    {
      float r, g, b;

      // Nothing is clamped here, so a hue outside 0..1 yields a sector outside 0..5 and takes the
      // default branch with f as computed; H = 1.2 gives i = 7, f = 0.2.
      int i = (int)Math.Floor(H * 6);
      float f = H * 6 - i;
      switch (i)
      {
        case 0:
        default:
          r = 1;
          g = f;
          b = 0;
          break;
        case 1:
          r = 1 - f;
          g = 1;
          b = 0;
          break;
        case 2:
          r = 0;
          g = 1;
          b = f;
          break;
        case 3:
          r = 0;
          g = 1 - f;
          b = 1;
          break;
        case 4:
          r = f;
          g = 0;
          b = 1;
          break;
        case 5:
          r = 1;
          g = 0;
          b = 1 - f;
          break;
      }

      float i2 = 1 - S;
      return new Vector3()
      {
        X = (i2 + r * S) * V,
        Y = (i2 + g * S) * V,
        Z = (i2 + b * S) * V,
      };
    }
  }
}
