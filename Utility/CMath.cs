/*
 * Blends two colors channel by channel, with the weight clamped to 0..1.
 */
namespace Utility
{
	public static class CMath
	{
		public static Microsoft.Xna.Framework.Color LerpColor(Microsoft.Xna.Framework.Color x, Microsoft.Xna.Framework.Color y, float t)
		{
			t = FMath.Clamp(t, 0f, 1f);
			float r = x.R * (1f - t) + y.R * t;
			float g = x.G * (1f - t) + y.G * t;
			float b = x.B * (1f - t) + y.B * t;
			// The three-byte constructor makes the result opaque, and each channel is truncated
			// rather than rounded.
			return new Microsoft.Xna.Framework.Color((byte)r, (byte)g, (byte)b);
		}
	}
}
