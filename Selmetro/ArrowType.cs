/*
 * Enumeration of nine arrow and marker kinds, with None first at zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JigLibX.Physics;

using MySystem;

namespace Selmetro
{
	public enum ArrowType
	{
		None,
		Arrow,
		BendArrow,
		Hands,
		HandsGray,
		UpArrow,
		Jump,
		ArrowOnTama,
		Marker,
	}
}
