/*
 * Wraps one shared RandomMT with range helpers and random points inside the unit ball and disc.
 * Points come from rejection sampling. Each of two 2048-entry ring buffers holds precomputed
 * points: UpdateStock tops them up, and Sphere or SphereV2 drain them. When a buffer is empty, a
 * point is sampled directly.
 */
namespace Utility
{
	public static class Rnd
	{
		public static bool NextBool()
		{
			return random.NextBool();
		}
		public static void NextByte(byte[] buffer)
		{
			random.NextBytes(buffer);
		}
		public static int Next()
		{
			return random.Next();
		}
		public static int Next(int maxValue)
		{
			return random.Next(maxValue);
		}
		public static int Next(int minValue, int maxValue)
		{
			return random.Next(minValue, maxValue);
		}
		public static double NextDouble()
		{
			return random.NextDouble();
		}
		public static float NextFloat()
		{
			return random.NextFloat();
		}
		public static float NextFloat(float min, float max)
		{
			// Maps NextFloat linearly. A base of 0.25 with min 2 and max 6 gives 2 + 0.25*4 = 3.
			return min + random.NextFloat() * (max - min);
		}
		public static float NextFloatPI()
		{
			return random.NextFloat() * FMath.PI;
		}
		public static float Gaussian()
		{
			return random.Gaussian();
		}
		public static float Scattered(float scattered)
		{
			return random.Scattered(scattered);
		}
		/// <summary>
		/// The mask works as modulo only because 2048 is a power of two, so index &amp; 2047 wraps
		/// 2048 back to 0.
		/// </summary>
		private const int SphereMax = 2048;
		private const int SphereMask = 2047;
		private const int SphereV2Max = 2048;
		private const int SphereV2Mask = 2047;
		private static RandomMT random = new RandomMT();
		private static Microsoft.Xna.Framework.Vector3[] SphereVector = new Microsoft.Xna.Framework.Vector3[SphereMax];
		/// <summary>
		/// Read position of the oldest stocked vector. It keeps growing and is wrapped by the mask
		/// on each use.
		/// </summary>
		private static int SphereTop = 0;
		/// <summary>
		/// Number of stocked vectors, from 0 to SphereMax.
		/// </summary>
		private static int SphereCount = 0;
		private static Microsoft.Xna.Framework.Vector2[] SphereVector2 = new Microsoft.Xna.Framework.Vector2[SphereV2Max];
		private static int SphereV2Top = 0;
		private static int SphereV2Count = 0;
		public static int GetSphereCount()
		{
			return SphereCount;
		}
		public static int GetSphereV2Count()
		{
			return SphereV2Count;
		}
		public static void UpdateStock()
		{
			// Adds at most 32 points per call. The write slot is Top + Count wrapped: Top 2040
			// with Count 10 writes slot 2050 & 2047 = 2.
			for (int i = 0; i < 32; i++)
			{
				if (SphereCount >= SphereMax)
				{
					break;
				}
				Rnd.SphereVector[Rnd.SphereTop + Rnd.SphereCount++ & SphereMask] = Rnd._Sphere();
			}
			for (int j = 0; j < 32; j++)
			{
				if (SphereV2Count >= SphereV2Max)
				{
					break;
				}
				Rnd.SphereVector2[Rnd.SphereV2Top + Rnd.SphereV2Count++ & SphereV2Mask] = Rnd._SphereV2();
			}
		}
		public static Microsoft.Xna.Framework.Vector3 Sphere()
		{
			if (SphereCount == 0)
			{
				return _Sphere();
			}
			// Takes the oldest stocked vector, advancing Top and lowering Count.
			Rnd.SphereCount--;
			return Rnd.SphereVector[Rnd.SphereTop++ & SphereMask];
		}
		private static Microsoft.Xna.Framework.Vector3 _Sphere()
		{
			float x;
			float y;
			float z;
			float lengthSquared;
			do
			{
				x = Rnd.random.NextFloat() * 2f - 1f;
				y = Rnd.random.NextFloat() * 2f - 1f;
				z = Rnd.random.NextFloat() * 2f - 1f;
				lengthSquared = x * x + y * y + z * z;
			}
			while (lengthSquared <= 1E-05f || lengthSquared >= 1f);
			return new Microsoft.Xna.Framework.Vector3(x, y, z);
		}
		public static Microsoft.Xna.Framework.Vector3 SphereNormal()
		{
			return Microsoft.Xna.Framework.Vector3.Normalize(Rnd.Sphere());
		}
		public static Microsoft.Xna.Framework.Vector3 Sphere(float minRadius, float maxRadius)
		{
			Microsoft.Xna.Framework.Vector3 point = Rnd.Sphere();
			// Gives length minRadius + |p|(maxRadius - minRadius) along p's direction. For |p| 0.5
			// with radii 1 and 3, the length is 2.
			return Microsoft.Xna.Framework.Vector3.Normalize(point) * minRadius + point * (maxRadius - minRadius);
		}
		public static Microsoft.Xna.Framework.Vector2 SphereV2(float ir)
		{
			float x;
			float y;
			float lengthSquared;
			do
			{
				x = Rnd.random.NextFloat() * 2f - 1f;
				y = Rnd.random.NextFloat() * 2f - 1f;
				lengthSquared = x * x + y * y;
			}
			while (lengthSquared <= ir || lengthSquared >= 1f);
			return new Microsoft.Xna.Framework.Vector2(x, y);
		}
		private static Microsoft.Xna.Framework.Vector2 _SphereV2()
		{
			float x;
			float y;
			float lengthSquared;
			do
			{
				x = Rnd.random.NextFloat() * 2f - 1f;
				y = Rnd.random.NextFloat() * 2f - 1f;
				lengthSquared = x * x + y * y;
			}
			while (lengthSquared <= 1E-05f || lengthSquared >= 1f);
			return new Microsoft.Xna.Framework.Vector2(x, y);
		}
		public static Microsoft.Xna.Framework.Vector2 SphereV2()
		{
			if (SphereV2Count == 0)
			{
				return _SphereV2();
			}
			Rnd.SphereV2Count--;
			return Rnd.SphereVector2[Rnd.SphereV2Top++ & SphereV2Mask];
		}
		public static Microsoft.Xna.Framework.Vector2 SphereV2Normal()
		{
			return Microsoft.Xna.Framework.Vector2.Normalize(Rnd.SphereV2());
		}
		public static Microsoft.Xna.Framework.Vector3 SphereXZ()
		{
			// Samples directly instead of using the stock, placing the disc's x and y on world X
			// and Z.
			Microsoft.Xna.Framework.Vector2 vector = Rnd._SphereV2();
			return new Microsoft.Xna.Framework.Vector3(vector.X, 0f, vector.Y);
		}
		public static Microsoft.Xna.Framework.Vector3 SphereXZ(float ir)
		{
			Microsoft.Xna.Framework.Vector2 vector = Rnd.SphereV2(ir);
			return new Microsoft.Xna.Framework.Vector3(vector.X, 0f, vector.Y);
		}
		public static Microsoft.Xna.Framework.Vector3 SphereXZNormal()
		{
			// Unit vector in the XZ plane, taken from the stock when it has entries.
			Microsoft.Xna.Framework.Vector2 vector = Rnd.SphereV2Normal();
			return new Microsoft.Xna.Framework.Vector3(vector.X, 0f, vector.Y);
		}
	}
}
