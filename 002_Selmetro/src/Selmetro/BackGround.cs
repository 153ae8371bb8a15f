using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Selmetro
{
    /// <summary>
    /// What the environment cube maps of Scene show.
    /// </summary>
    public class BackGround
    {
        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content) { throw new NotImplementedException(); }
    }
}
