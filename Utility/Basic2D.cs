/*
 * Draws full-target quads and textured rectangles through one shared effect, builds mipmap chains
 * on the CPU, and wraps drawing into 2D and cube render targets. LoadContent must run first. It
 * stores the device and effect in static fields that the drawing methods read, fills a four-vertex
 * unit-square buffer and creates a 1x1 white texture. Each blit method picks technique "Basic2D"
 * and a pass by name, sets effect parameters, then draws two triangle-strip triangles, either from
 * the stored buffer or from vertices built per call. The render-target helpers save the viewport,
 * let a caller's delegate draw, then rebind the back buffer and put the viewport back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Utility
{
  public class Basic2D
  {
    /// <summary>
    /// Null until LoadContent assigns them, so every draw method here depends on LoadContent having
    /// run.
    /// </summary>
    static GraphicsDevice device;
    static Effect effect;
    static VertexDeclaration vd;
    static VertexDeclaration vdvc;
    static VertexBuffer vb;

    public static Texture2D white;

    /// <summary>
    /// Position-only vertex for the shared unit-square buffer, with a single Vector2 at offset 0.
    /// </summary>
    struct VertexDecl : IVertexType
    {
      public Vector2 Position;

      public VertexDeclaration VertexDeclaration
      {
        get
        {
          return new VertexDeclaration(Elements);
        }
      }

      public static VertexElement[] Elements = new VertexElement[]
      {
        new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.Position, 0),
      };
    }

    /// <summary>
    /// Offsets follow the field layout: Position takes bytes 0-7, UV bytes 8-15, and the packed
    /// 4-byte Color starts at 16, giving 20 bytes per vertex.
    /// </summary>
    struct VertexDeclVertexColor : IVertexType
    {
      public Vector2 Position;
      public Vector2 UV;
      public Color Color;

      public VertexDeclaration VertexDeclaration
      {
        get
        {
          return new VertexDeclaration(Elements);
        }
      }

      public static VertexElement[] Elements = new VertexElement[]
      {
        new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.Position, 0),
        new VertexElement(8, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
        new VertexElement(16, VertexElementFormat.Color, VertexElementUsage.Color, 0),
      };
    }

    public static void LoadContent(GraphicsDevice device, Effect effect)
    {
      Basic2D.device = device;
      Basic2D.effect = effect;
      vd = new VertexDeclaration(VertexDecl.Elements);
      vdvc = new VertexDeclaration(VertexDeclVertexColor.Elements);
      vb = new VertexBuffer(device, vd, 4, BufferUsage.WriteOnly);

      VertexDecl[] data = new VertexDecl[4];
      // Index y*2+x stores the corners as (0,0), (1,0), (0,1), (1,1), the zigzag order a
      // two-triangle strip needs; positions span 0..1 on both axes.
      for (int y = 0; y < 2; y++)
      {
        for (int x = 0; x < 2; x++)
        {
          data[y * 2 + x].Position = new Vector2(x, y);
        }
      }
      vb.SetData<VertexDecl>(data);

      // A 1x1 texture holding one white texel, exposed as a public field.
      white = new Texture2D(device, 1, 1, false, SurfaceFormat.Color);
      white.SetData(new Color[] { Color.White });
    }

    /// <summary>
    /// Builds the quad per call instead of using vb, with corners in the order top-left, top-right,
    /// bottom-left, bottom-right. uvs and colors must hold at least four entries in that same
    /// order, or the loop throws. Unlike DrawBlt, it sets no render state, so blend and depth state
    /// left by earlier calls apply.
    /// </summary>
    public static void DrawBltVertexColor(Texture2D tex, Vector2 position, Vector2 size, Vector2[] uvs, Color[] colors)
    {
      effect.CurrentTechnique = effect.Techniques["Basic2D"];
      effect.Parameters["Texture"].SetValue(tex);
      VertexDeclVertexColor[] data = new VertexDeclVertexColor[4];

      data[0].Position = position;
      data[1].Position = position + new Vector2(size.X, 0);
      data[2].Position = position + new Vector2(0, size.Y);
      data[3].Position = position + size;

      for (int i = 0; i < 4; i++)
      {
        data[i].UV = uvs[i];
        data[i].Color = colors[i];
      }

      // Apply comes after SetValue, so the pass takes the texture that was just set.
      effect.CurrentTechnique.Passes["BltTexVC"].Apply();
      device.DrawUserPrimitives(PrimitiveType.TriangleStrip, data, 0, 2);
    }

    /// <summary>
    /// Draws the shared unit square with tex, forcing opaque render state and a white DiffuseColor.
    /// </summary>
    public static void DrawBlt(Texture2D tex)
    {
      RenderStateManager.SetRenderState(MyRenderState.Opaque);

      effect.CurrentTechnique = effect.Techniques["Basic2D"];
      effect.Parameters["Texture"].SetValue(tex);
      effect.Parameters["DiffuseColor"].SetValue(new Vector4(1, 1, 1, 1));
      // The last two components are half a texel in UV units; for a 256x128 texture they are
      // 0.5/256 = 0.001953 and 0.5/128 = 0.003906.
      effect.Parameters["TransformUV"].SetValue(new Vector4(1, 1, 0.5f / tex.Width, 0.5f / tex.Height));


      device.SetVertexBuffer(vb);
      effect.CurrentTechnique.Passes["Blt"].Apply();
      device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
    }

    public static void DrawHeightAndNormal(Texture2D tex)
    {
      DrawHeightAndNormal(tex, 1);
    }

    /// <summary>
    /// Same path as DrawBlt but through the "HeightNormal" pass, with no half-texel offset and
    /// NormalScale passed as given; the one-argument overload uses 1.
    /// </summary>
    public static void DrawHeightAndNormal(Texture2D tex, float NormalScale)
    {
      RenderStateManager.SetRenderState(MyRenderState.Opaque);

      effect.CurrentTechnique = effect.Techniques["Basic2D"];
      effect.Parameters["Texture"].SetValue(tex);
      effect.Parameters["DiffuseColor"].SetValue(new Vector4(1, 1, 1, 1));
      effect.Parameters["TransformUV"].SetValue(new Vector4(1, 1, 0, 0));
      effect.Parameters["NormalScale"].SetValue(NormalScale);

      device.SetVertexBuffer(vb);
      effect.CurrentTechnique.Passes["HeightNormal"].Apply();
      device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
    }

    /// <summary>
    /// Rewrites every level from 1 upward; only level 0 is read from the texture. Only Alpha8 (one
    /// byte per texel) and Color (four bytes per texel) are handled; other formats leave the
    /// texture unchanged.
    /// </summary>
    public static void GenerateMipmap(Texture2D tex)
    {
      if (tex.Format == SurfaceFormat.Alpha8)
      {
        int Width = tex.Width;
        int Height = tex.Height;
        byte[] Level = new byte[Width * Height];
        tex.GetData<byte>(0, new Rectangle(0, 0, Width, Height), Level, 0, Level.Length);

        for (int i = 1; i < tex.LevelCount; i++)
        {
          // Halves and rounds down, as the texture's own levels do. Example: 5 becomes 2, step 2,
          // so each 2x2 box of the source gives one texel.
          int NWidth = System.Math.Max(1, Width / 2);
          int NHeight = System.Math.Max(1, Height / 2);
          int WDstep = Width / NWidth;
          int HDstep = Height / NHeight;

          byte[] NextLevel = new byte[NWidth * NHeight];

          for (int y = 0; y < NHeight; y++)
          {
            for (int x = 0; x < NWidth; x++)
            {
              // Averages the four corner texels of the source box.
              int a22 =
                  Level[(y * HDstep + 0) * Width + (x * WDstep + 0)] +
                  Level[(y * HDstep + 0) * Width + (x * WDstep + (WDstep - 1))] +
                  Level[(y * HDstep + (HDstep - 1)) * Width + (x * WDstep + 0)] +
                  Level[(y * HDstep + (HDstep - 1)) * Width + (x * WDstep + (WDstep - 1))];

              // Four bytes sum to at most 1020, so a right shift by 2 gives a truncated mean
              // within 0..255; corners 10, 11, 12, 13 sum to 46 and give 11.
              NextLevel[y * NWidth + x] = (byte)(a22 >> 2);
            }
          }

          tex.SetData<byte>(i, new Rectangle(0, 0, NWidth, NHeight), NextLevel, 0, NextLevel.Length);

          // The next pass reads from this level, so each level derives from the one just built
          // rather than from level 0.
          Width = NWidth;
          Height = NHeight;
          Level = NextLevel;
        }
      }
      else if (tex.Format == SurfaceFormat.Color)
      {
        int Width = tex.Width;
        int Height = tex.Height;
        byte[] Level = new byte[Width * Height * 4];
        tex.GetData<byte>(0, new Rectangle(0, 0, Width, Height), Level, 0, Level.Length);

        for (int i = 1; i < tex.LevelCount; i++)
        {
          int NWidth = System.Math.Max(1, Width / 2);
          int NHeight = System.Math.Max(1, Height / 2);
          int WDstep = Width / NWidth;
          int HDstep = Height / NHeight;

          byte[] NextLevel = new byte[NWidth * NHeight * 4];

          for (int y = 0; y < NHeight; y++)
          {
            for (int x = 0; x < NWidth; x++)
            {
              // e steps through the four bytes of a texel, so each channel is averaged separately
              // with the same corner pattern as the Alpha8 branch.
              for (int e = 0; e < 4; e++)
              {
                int a22 =
                    Level[(y * HDstep + 0) * Width * 4 + (x * WDstep + 0) * 4 + e] +
                    Level[(y * HDstep + 0) * Width * 4 + (x * WDstep + (WDstep - 1)) * 4 + e] +
                    Level[(y * HDstep + (HDstep - 1)) * Width * 4 + (x * WDstep + 0) * 4 + e] +
                    Level[(y * HDstep + (HDstep - 1)) * Width * 4 + (x * WDstep + (WDstep - 1)) * 4 + e];

                NextLevel[(y * NWidth + x) * 4 + e] = (byte)(a22 >> 2);
              }
            }
          }

          tex.SetData<byte>(i, new Rectangle(0, 0, NWidth, NHeight), NextLevel, 0, NextLevel.Length);

          Width = NWidth;
          Height = NHeight;
          Level = NextLevel;
        }
      }
    }


    /// <summary>
    /// Runs rt_draw with rt bound, then rebinds the back buffer. The viewport is saved first and
    /// restored at the end, because binding a render target resets it to that target's size.
    /// </summary>
    public static void DrawRenderTarget(RenderTarget2D rt, RenderTargetDraw rt_draw)
    {
      Viewport vpt = device.Viewport;
      device.SetRenderTarget(rt);

      rt_draw();

      device.SetRenderTarget(null);
      device.Viewport = vpt;
    }

    public static void DrawRenderTarget(RenderTargetCube rt_cube, RenderTargetCubeDraw rt_cube_draw)
    {
      Viewport vpt = device.Viewport;

      // A 90-degree field of view with aspect 1 makes each face's frustum cover exactly one side
      // of the cube, with near 1 and far 100000.
      Matrix proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1, 1, 100000);
      Vector3[] dir = new Vector3[] { new Vector3(1, 0, 0), new Vector3(-1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, -1, 0), new Vector3(0, 0, -1), new Vector3(0, 0, 1), };
      Vector3[] up = new Vector3[] { new Vector3(0, 1, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1), new Vector3(0, 0, 1), new Vector3(0, 1, 0), new Vector3(0, 1, 0), };

      for (int i = 0; i < 6; i++)
      {
        // The cast pairs face i with dir[i] and up[i], so the two arrays must stay in CubeMapFace
        // enum order.
        device.SetRenderTarget(rt_cube, (CubeMapFace)i);

        Matrix view = Matrix.CreateLookAt(new Vector3(0, 0, 0), dir[i], up[i]);
        rt_cube_draw(proj, view);

        device.SetRenderTarget(null);
      }

      device.Viewport = vpt;
    }
  }
}
