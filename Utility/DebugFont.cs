/*
 * Queues debug text on an instance and draws all of it in one call as 15x15-pixel glyph quads cut
 * from a grid of 8x8 texel cells. The static LoadContent stores the effect and texture that every
 * instance shares, and it must run before Draw. DrawString only records the string, position and
 * colour. Draw turns the queue into a triangle list, sets translucent render state and the font
 * technique, and issues a single draw call. The queue is kept across Draw calls until Clear
 * empties it.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

#pragma warning disable 1591 // 警告 CS1591 を無効にします。

namespace Utility
{
  public class DebugFont
  {
    static Effect effect;
    static Texture2D tex;

    static VertexDeclaration vd = VertexPositionColorTexture.VertexDeclaration;

    public static void LoadContent(GraphicsDevice device, Effect effect, Texture2D tex)
    {
      DebugFont.effect = effect;
      DebugFont.tex = tex;
    }

    class DebugString
    {
      public string str;
      public Vector2 pos;
      public Color col;

      public DebugString(string str, Vector2 pos, Color col)
      {
        this.str = str;
        this.pos = pos;
        this.col = col;
      }
    }

    List<DebugString> debugStrings = new List<DebugString>();

    public void Clear()
    {
      debugStrings.Clear();
    }

    public void DrawString(string str, int px, int py, Color col)
    {
      DrawString(str, new Vector2(px, py), col);

    }

    public void DrawString(string str, Vector2 pos, Color col)
    {
      debugStrings.Add(new DebugString(str, pos, col));

    }



    public void Draw(GraphicsDevice device)
    {
      if (debugStrings.Count ==  0)
      {
        return;
      }


      List<VertexPositionColorTexture> SpriteVertices = new List<VertexPositionColorTexture>();
      foreach (DebugString debugString in debugStrings)
      {
        // Each UTF-8 byte is one glyph cell, so a non-ASCII character takes several cells and
        // several advances.
        byte[] txt = Encoding.UTF8.GetBytes(debugString.str);

        Vector3 cpos = new Vector3(debugString.pos, 0.0f);
        foreach (byte ch in txt)
        {
          if (ch != 0x20) // space
          {
            int ctx, cty;

            // The low five bits pick the column and the remaining bits the row of a 32-column
            // grid, in texel units; 'A' (0x41) is column 1, row 2, giving (8, 16).
            ctx = (ch & 0x1f) * 8;
            cty = (ch >> 5) * 8;

            VertexPositionColorTexture UL, UR, LL, LR;
            UL = new VertexPositionColorTexture(cpos, debugString.col, new Vector2(ctx, cty));
            // An 8-texel cell is stretched over 15 pixels, and the far UV edge stops half a texel
            // short, at 7.5 texels in.
            UR = new VertexPositionColorTexture(cpos + new Vector3(15, 0, 0), debugString.col, new Vector2(ctx + 8 - 0.5f, cty));
            LL = new VertexPositionColorTexture(cpos + new Vector3(0, 15, 0), debugString.col, new Vector2(ctx, cty + 8 - 0.5f));
            LR = new VertexPositionColorTexture(cpos + new Vector3(15, 15, 0), debugString.col, new Vector2(ctx + 8 - 0.5f, cty + 8 - 0.5f));

            SpriteVertices.Add(UL);
            SpriteVertices.Add(UR);
            SpriteVertices.Add(LL);
            SpriteVertices.Add(LL);
            SpriteVertices.Add(UR);
            SpriteVertices.Add(LR);
          }

          // Advances 16 pixels for every byte, spaces included, even though spaces emit no quad.
          cpos.X += 16;
        }
      }



      RenderStateManager.Initialize(device);
      RenderStateManager.SetRenderState(MyRenderState.Translucent);


      effect.CurrentTechnique = effect.Techniques["RenderDebugFont"];
      effect.Parameters["Texture"].SetValue(tex);
      // Vertices carry pixel positions and texel-unit UVs; these reciprocal sizes are the only
      // link to the viewport and texture dimensions.
      effect.Parameters["ScreenParam"].SetValue(new Vector4(1f / device.Viewport.Width, 1f / device.Viewport.Height, 0, 0));
      effect.Parameters["TextureParam"].SetValue(new Vector4(1f / tex.Width, 1f / tex.Height, 0, 0));
      effect.CurrentTechnique.Passes["Blt"].Apply();

      // Each glyph adds six vertices, so Count/3 is two triangles per glyph.
      device.DrawUserPrimitives(PrimitiveType.TriangleList, SpriteVertices.ToArray(), 0, SpriteVertices.Count / 3);
    }
  }
}
