/*
 * Callback signatures for drawing, one taking projection and view matrices.
 */
namespace Utility
{
    using Microsoft.Xna.Framework;

    public delegate void RenderTargetCubeDraw(Matrix projection, Matrix view);
    public delegate void RenderTargetDraw();
}
