/*
 * Bit-flag enumeration in which Normal combines High, Low and ShadowMap, giving 7.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace MySystem
{
	public enum ShapeType { High = 1 , Low = 2 , ShadowMap = 4 , Hud = 8 , Normal = High|Low|ShadowMap }
}
