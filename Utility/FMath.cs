/*
 * FMath is a set of static math helpers built around an integer angle unit in which one full turn
 * is 0x10000 and values are wrapped by masking with 0xffff. It converts angles to radians and
 * wraps the trig functions in that unit, and also provides clamps, shear matrices and
 * piecewise-linear lookup over a key table. A private region rebuilds several quaternion and
 * matrix constructors by hand. Test compares the library versions against those rebuilds and
 * against literal expected values. The class holds no mutable state, so the methods can be called
 * in any order.
 */
using System;
using Microsoft.Xna.Framework;

namespace Utility
{
	/// <summary>
	/// 算術用ライブラリ
	/// </summary>
	public static class FMath
	{
		/// <summary>
		/// Single-precision π shared by AngleToRadian, DegreeToRadian and the rotation setups in
		/// Test.
		/// </summary>
		static public readonly float PI = 3.1415927f;
		/// <summary>
		/// A quarter turn is 0x4000 units, and Sin(0x4000) is 1, so AngleDown points toward +Y and
		/// AngleUp (three quarters) toward -Y.
		/// </summary>
		static public readonly int AngleRight = 0;
		static public readonly int AngleUp = 0xc000;
		static public readonly int AngleLeft = 0x8000;
		static public readonly int AngleDown = 0x4000;

		/// <summary>
		/// trgからselfを見たときの方向
		/// </summary>
		static public int RelativeAngle(int trg, int self)
		{
			//self原点にしようかね
			var angle = (trg - self) & 0xffff;
			// After masking, the difference lies in 0..0xffff and is folded here into the signed
			// range -0x8000..0x7fff. For example, trg 0 and self 0x100 give (-0x100 & 0xffff) =
			// 0xff00, which becomes -0x100.
			if (angle >= 0x8000)
			{
				// Subtracting one full turn moves the value to the negative side while keeping the
				// same direction.
				angle -= 0x10000;
			}
			return angle;
		}
		/// <summary>
		///		AngleからRadianへ変更します
		/// </summary>
		static public float AngleToRadian(int th)
		{
			// Masking maps negative angles into one turn first, so the result is always in [0,
			// 2π); -0x4000 becomes 0xC000, which is 1.5π.
			return 2f * PI / 0x10000 * (th & 0xffff);
		}
		/// <summary>
		///		DegreeのRadianへ変更します
		/// </summary>
		static public float DegreeToRadian(float degree)
		{
			// Scales by the ratio of one turn in radians to one turn in degrees; 90 gives π/2
			// here.
			return 2f * PI * degree / 360f;
		}
		/// <summary>
		///		Sinを計算します。
		/// </summary>
		/// <param name="th">何故か64k分割</param>
		static public float Sin(int th)
		{
			// Shifting left by one and multiplying by π/0x10000 equals th·2π/0x10000. The shifted
			// value is at most 0x1fffe, so it fits in an int. Example: th 0x4000 becomes
			// 0x8000·π/0x10000, which is π/2, and the result is 1.
			return (float)(Math.Sin(((th & 0xffff) << 1) * Math.PI / 0x10000));
		}
		/// <summary>
		///		Cosを計算します。
		/// </summary>
		/// <param name="th">何故か64k分割</param>
		static public float Cos(int th)
		{
			// Uses the same angle-to-radian mapping as Sin, so Cos(AngleUp) and Cos(AngleDown) are
			// about 0 and Cos(AngleLeft) is -1.
			return (float)(Math.Cos(((th & 0xffff) << 1) * Math.PI / 0x10000));
		}
		/// <summary>
		///		Tanを計算します
		/// </summary>
		static public float Tan(int th)
		{
			// At 0x4000 and 0xC000 the radian value sits next to ±π/2, so the result is a very
			// large magnitude rather than a bounded number.
			return (float)(Math.Tan(((th & 0xffff) << 1) * Math.PI / 0x10000));
		}
		/// <summary>
		///		Atan2を計算します
		/// </summary>
		static public int Atan2(float y, float x)
		{
			// Math.Atan2 returns -π..π, so the result spans about -0x8000..0x8000 and is not
			// masked, and the int cast truncates toward zero. Atan2(1, 0) gives 0x4000. Negative
			// results are still valid input for Sin, Cos and AngleToRadian, because those methods
			// mask.
			return (int)(Math.Atan2(y, x) * 0x10000 / (Math.PI * 2));
		}
		/// <summary>
		///		Asinを計算します
		/// </summary>
		static public int Asin(float d)
		{
			// Math.Asin returns -π/2..π/2, which maps to about -0x4000..0x4000; inputs outside
			// [-1, 1] make Math.Asin return NaN.
			return (int)(Math.Asin(d) * 0x10000 / (Math.PI * 2));
		}
		/// <summary>
		///		Acosを計算します
		/// </summary>
		static public int Acos(float d)
		{
			// Math.Acos returns 0..π, which maps to about 0..0x8000, so the result is never
			// negative.
			return (int)(Math.Acos(d) * 0x10000 / (Math.PI * 2));
		}
		/// <summary>
		///		Floorを計算します
		/// </summary>
		static public float Floor(float a)
		{
			return (float)Math.Floor(a);
		}
		/// <summary>
		///		Sqrtを計算します
		/// </summary>
		static public float Sqrt(float a)
		{
			return (float)Math.Sqrt(a);
		}
		/// <summary>
		///		小数部分を取り出します
		/// </summary>
		static public float Frac(float a)
		{
			// Subtracts the floor rather than truncating, so the result is in [0, 1) even for
			// negatives: -1.25 gives 0.75.
			return a - Floor(a);
		}
		/// <summary>
		///		Pow関数です
		/// </summary>
		static public float Pow(float x, float y)
		{
			return (float)Math.Pow(x, y);
		}
		/// <summary>
		///		指定された値がこの範囲に収まるように制限し,範囲外の場合は上限と下限のうち近い方を戻します
		/// </summary>
		/// <param name="x">制限される値</param>
		/// <param name="min">範囲の下限</param>
		/// <param name="max">範囲の上限</param>
		/// <returns>value が min 未満の場合は min,value が max を超える場合は max,それ以外の場合は value</returns>
		static public float Clamp(float x, float min, float max)
		{
			// The lower bound is tested first, so if min exceeds max, any x below min returns min
			// and any other x above max returns max.
			if (x < min) return min;
			if (x > max) return max;
			return x;
		}
		/// <summary>
		///		指定された値がこの範囲に収まるように制限し,範囲外の場合は上限と下限のうち近い方を戻します
		/// </summary>
		/// <param name="x">制限される値</param>
		/// <param name="min">範囲の下限</param>
		/// <param name="max">範囲の上限</param>
		/// <returns>value が min 未満の場合は min,value が max を超える場合は max,それ以外の場合は value</returns>
		static public int Clamp(int x, int min, int max)
		{
			// Same order of checks as the float overload; no float conversion takes place.
			if (x < min) return min;
			if (x > max) return max;
			return x;
		}

		/// <summary>
		///		X軸方向の剪断行列です
		/// </summary>
		static public Matrix CreateShearX(float y, float z)
		{
			// Under XNA's row-vector transform (x' = x·M11 + y·M21 + z·M31 + M41), setting M12 and
			// M13 adds x·y to Y and x·z to Z. For example, CreateShearX(0.5f, 0) moves (2, 0, 0)
			// to (2, 1, 0).
			Matrix m = Matrix.Identity;
			m.M12 = y;
			m.M13 = z;
			return m;
		}
		/// <summary>
		///		Y軸方向の剪断行列です
		/// </summary>
		static public Matrix CreateShearY(float x, float z)
		{
			// M21 and M23 add the input's Y times x to X and its Y times z to Z, leaving Y itself
			// unchanged.
			Matrix m = Matrix.Identity;
			m.M21 = x;
			m.M23 = z;
			return m;
		}
		/// <summary>
		///		Z軸方向の剪断行列です
		/// </summary>
		static public Matrix CreateShearZ(float x, float y)
		{
			// M31 and M32 add the input's Z times x to X and its Z times y to Y.
			Matrix m = Matrix.Identity;
			m.M31 = x;
			m.M32 = y;
			return m;
		}

		/// <summary>
		///		lerpの線グラフ版(tは昇順でないとダメ)
		/// </summary>
		static public float LinearGraph(float[, ] keys, float t)
		{
			// keys is an n-by-2 table, with the sorted input key in column 0 and the output in
			// column 1. An empty table has no [0, 0] element, so the first comparison throws.
			int rowCount = keys.Length / 2;
			if (t <= keys[0, 0])
			{
				// Inputs at or before the first key are held at the first value rather than
				// extrapolated; the branch below does the same for the last key.
				return keys[0, 1];
			}
			else if (t >= keys[rowCount - 1, 0])
			{
				return keys[rowCount - 1, 1];
			}
			else
			{
				//2分探索
				int a, b;
				// a = -1 and b = rowCount are sentinels outside the valid rows. Rounding mid up in
				// the loop means a = mid always moves forward, so the loop ends. Trace with keys
				// {(0,0), (10,100), (20,50)} and t = 15: mid = 1 gives a = 1, then mid = 2 gives b
				// = 1, so the loop stops with a = 1.
				a = -1;
				b = rowCount;
				int mid;
				// Finds the last row whose key is <= t; the loop runs only when t lies strictly
				// between the first and last keys, so the result a stays within 0..rowCount-2 and a+1
				// is valid.
				while (a < b)
				{
					mid = (a + b + 1) / 2;
					if (keys[mid, 0] <= t)
					{
						a = mid;
					}
					else
					{
						b = mid - 1;
					}
				}
				// Because a is the last row with key ≤ t and t is below the final key, keys[a+1,
				// 0] > t ≥ keys[a, 0], so the denominator is never zero for sorted keys. In the
				// trace, diff = (15 − 10) / (20 − 10) = 0.5.
				var diff = (t - keys[a, 0]) / (keys[a + 1, 0] - keys[a, 0]);
				// Blends the two neighbouring outputs; the trace gives 100·0.5 + 50·0.5 = 75.
				return keys[a, 1] * (1f - diff) + keys[a + 1, 1] * diff;
			}
		}

		#region OldXNA
		/// <summary>
		/// Blends component-wise and then normalizes. A negative dot means the two quaternions lie
		/// on opposite hemispheres, so right is subtracted instead, because q and −q describe the
		/// same rotation. Test checks this against Quaternion.Lerp.
		/// </summary>
		static Quaternion QuaternionLerp(Quaternion left, Quaternion right, float amount)
		{
			Quaternion result = new Quaternion();
			float leftWeight = 1.0f - amount;
			float dot = left.X * right.X + left.Y * right.Y + left.Z * right.Z + left.W * right.W;
			if (dot >= 0.0f)
			{
				result.X = leftWeight * left.X + amount * right.X;
				result.Y = leftWeight * left.Y + amount * right.Y;
				result.Z = leftWeight * left.Z + amount * right.Z;
				result.W = leftWeight * left.W + amount * right.W;
			}
			else
			{
				result.X = leftWeight * left.X - amount * right.X;
				result.Y = leftWeight * left.Y - amount * right.Y;
				result.Z = leftWeight * left.Z - amount * right.Z;
				result.W = leftWeight * left.W - amount * right.W;
			}
			// Normalizing makes the output a unit quaternion whatever the lengths of the inputs;
			// unlike QuaternionSlerp, this method always returns unit length.
			float inverseLength = 1.0f / result.Length();
			result.X = result.X * inverseLength;
			result.Y = result.Y * inverseLength;
			result.Z = result.Z * inverseLength;
			result.W = result.W * inverseLength;
			return result;
		}
		static Quaternion QuaternionSlerp(Quaternion q0, Quaternion q1, float amount)
		{
			Quaternion result = new Quaternion();

			float weight1;
			float weight0;
			float dot = ((q0.X * q1.X) + (q0.Y * q1.Y)) + ((q0.Z * q1.Z) + (q0.W * q1.W));
			bool flip = false;
			// Negating dot and later the weight of q1 makes the interpolation follow the shorter
			// arc between the two rotations.
			if (dot < 0.0f)
			{
				flip = true;
				dot = -dot;
			}
			// When the inputs are nearly parallel, sin(angle) approaches zero and the division
			// below would blow up, so plain linear weights are used instead. Test's q1 and q2 have
			// a dot of 267, so they take this branch: 0.6·q1 + 0.4·q2 = (3.8, 6.4, 10.2, 16.6).
			if (dot > 0.999999f)
			{
				weight0 = 1.0f - amount;
				weight1 = flip ? -amount : amount;
			}
			else
			{
				// Weights are sin((1−t)θ)/sinθ and sin(tθ)/sinθ, where θ is the angle between the
				// inputs. The result is not renormalized, so unit inputs are needed for a unit
				// output.
				float angle = (float)(System.Math.Acos(dot));
				float inverseSin = (float)(1.0 / System.Math.Sin(angle));
				weight0 = (float)(System.Math.Sin((1.0f - amount) * angle)) * inverseSin;
				weight1 = flip ? (float)(-System.Math.Sin(amount * angle)) * inverseSin : (float)(System.Math.Sin(amount * angle)) * inverseSin;
			}
			result.X = (weight0 * q0.X) + (weight1 * q1.X);
			result.Y = (weight0 * q0.Y) + (weight1 * q1.Y);
			result.Z = (weight0 * q0.Z) + (weight1 * q1.Z);
			result.W = (weight0 * q0.W) + (weight1 * q1.W);
			return result;
		}
		/// <summary>
		/// Multiplies the three half-angle rotations together. Setting only pitch gives X =
		/// sin(pitch/2), setting only yaw gives Y = sin(yaw/2), and setting only roll gives Z =
		/// sin(roll/2), so pitch turns about X, yaw about Y and roll about Z.
		/// </summary>
		static Quaternion QuaternionCreateFromYawPitchRoll(float yaw, float pitch, float roll)
		{
			float halfRoll = roll * 0.5f;
			float sinHalfRoll = (float)System.Math.Sin(halfRoll);
			float cosHalfRoll = (float)System.Math.Cos(halfRoll);
			float halfPitch = pitch * 0.5f;
			float sinHalfPitch = (float)System.Math.Sin(halfPitch);
			float cosHalfPitch = (float)System.Math.Cos(halfPitch);
			float halfYaw = yaw * 0.5f;
			float sinHalfYaw = (float)System.Math.Sin(halfYaw);
			float cosHalfYaw = (float)System.Math.Cos(halfYaw);
			return new Quaternion()
			{
				X = ((cosHalfYaw * sinHalfPitch) * cosHalfRoll) + ((sinHalfYaw * cosHalfPitch) * sinHalfRoll),
				Y = ((sinHalfYaw * cosHalfPitch) * cosHalfRoll) - ((cosHalfYaw * sinHalfPitch) * sinHalfRoll),
				Z = ((cosHalfYaw * cosHalfPitch) * sinHalfRoll) - ((sinHalfYaw * sinHalfPitch) * cosHalfRoll),
				W = ((cosHalfYaw * cosHalfPitch) * cosHalfRoll) + ((sinHalfYaw * sinHalfPitch) * sinHalfRoll),
			};
		}
		/// <summary>
		/// The rows hold the right, up and facing axes, with the object position in the fourth row
		/// as a row-vector translation. If the camera is within 0.01 of the object, the facing
		/// direction falls back to the negated camera forward vector.
		/// </summary>
		static Matrix MatrixCreateBillboard(Vector3 objectPosition, Vector3 cameraPosition, Vector3 cameraUpVector, Vector3 cameraForwardVector)
		{
			Vector3 zAxis = objectPosition - cameraPosition;
			float lengthSquared = zAxis.LengthSquared();
			if (lengthSquared < 0.0001f)
				zAxis = -cameraForwardVector;
			else
				zAxis = zAxis * (float)(1.0 / System.Math.Sqrt(lengthSquared));
			Vector3 xAxis = Vector3.Cross(cameraUpVector, zAxis);
			xAxis.Normalize();
			Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
			Matrix mat = new Matrix();
			mat.M11 = xAxis.X; mat.M12 = xAxis.Y; mat.M13 = xAxis.Z; mat.M14 = 0f;
			mat.M21 = yAxis.X; mat.M22 = yAxis.Y; mat.M23 = yAxis.Z; mat.M24 = 0f;
			mat.M31 = zAxis.X; mat.M32 = zAxis.Y; mat.M33 = zAxis.Z; mat.M34 = 0f;
			mat.M41 = objectPosition.X; mat.M42 = objectPosition.Y; mat.M43 = objectPosition.Z; mat.M44 = 1f;
			return mat;
		}
		/// <summary>
		/// The translation is written into M14, M24 and M34 rather than the fourth row. Test
		/// therefore compares the transpose of this matrix with Matrix.CreateLookAt.
		/// </summary>
		static Matrix MatrixCreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
		{
			Vector3 zAxis = cameraPosition - cameraTarget;
			zAxis.Normalize();
			Vector3 xAxis = Vector3.Cross(cameraUpVector, zAxis);
			xAxis.Normalize();
			Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
			Matrix result = new Matrix();
			result.M11 = xAxis.X; result.M12 = xAxis.Y; result.M13 = xAxis.Z; result.M14 = -Vector3.Dot(xAxis, cameraPosition);
			result.M21 = yAxis.X; result.M22 = yAxis.Y; result.M23 = yAxis.Z; result.M24 = -Vector3.Dot(yAxis, cameraPosition);
			result.M31 = zAxis.X; result.M32 = zAxis.Y; result.M33 = zAxis.Z; result.M34 = -Vector3.Dot(zAxis, cameraPosition);
			result.M41 = 0.0f; result.M42 = 0.0f; result.M43 = 0.0f; result.M44 = 1.0f;
			return result;
		}
		/// <summary>
		/// z' = z/(n−f) + n/(n−f), so z = −near maps to 0 and z = −far maps to 1. X is scaled so
		/// that ±width/2 reaches ±1; with width 640, x = 320 gives 1.
		/// </summary>
		static Matrix MatrixCreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
		{
			Matrix result = new Matrix();
			result.M11 = 2.0f / width; result.M12 = 0.0f; result.M13 = 0.0f; result.M14 = 0.0f;
			result.M21 = 0.0f; result.M22 = 2.0f / height; result.M23 = 0.0f; result.M24 = 0.0f;
			result.M31 = 0.0f; result.M32 = 0.0f; result.M33 = 1.0f / (zNearPlane - zFarPlane); result.M34 = 0.0f;
			result.M41 = 0.0f; result.M42 = 0.0f; result.M43 = zNearPlane / (zNearPlane - zFarPlane); result.M44 = 1.0f;
			return result;
		}
		/// <summary>
		/// x' = 2x/(r−l) + (l+r)/(l−r), so x = left gives −1 and x = right gives 1. With left 10
		/// and right 100, x = 55 maps to 0. Y works the same way with bottom and top, and Z is
		/// handled as in MatrixCreateOrthographic.
		/// </summary>
		static Matrix MatrixCreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
		{
			Matrix result = new Matrix();
			result.M11 = 2.0f / (right - left); result.M12 = 0.0f; result.M13 = 0.0f; result.M14 = 0.0f;
			result.M21 = 0.0f; result.M22 = 2.0f / (top - bottom); result.M23 = 0.0f; result.M24 = 0.0f;
			result.M31 = 0.0f; result.M32 = 0.0f; result.M33 = 1.0f / (zNearPlane - zFarPlane); result.M34 = 0.0f;
			result.M41 = (left + right) / (left - right); result.M42 = (top + bottom) / (bottom - top); result.M43 = zNearPlane / (zNearPlane - zFarPlane); result.M44 = 1.0f;
			return result;
		}
		/// <summary>
		/// Dividing a, b, c and d by the same length normalizes the plane's normal without moving
		/// the plane. The matrix is I − 2nnᵀ with translation −2dn. For the plane (0, 1, 0, −2),
		/// meaning y = 2, the point y = 3 maps to −3 + 4 = 1.
		/// </summary>
		static Matrix MatrixCreateReflection(float a, float b, float c, float d)
		{
			float inverseLength = (float)(1.0 / System.Math.Sqrt(a * a + b * b + c * c));
			a *= inverseLength;
			b *= inverseLength;
			c *= inverseLength;
			d *= inverseLength;
			Matrix result = new Matrix();
			result.M11 = -2.0f * a * a + 1.0f; result.M12 = -2.0f * b * a; result.M13 = -2.0f * c * a; result.M14 = 0.0f;
			result.M21 = -2.0f * a * b; result.M22 = -2.0f * b * b + 1.0f; result.M23 = -2.0f * c * b; result.M24 = 0.0f;
			result.M31 = -2.0f * a * c; result.M32 = -2.0f * b * c; result.M33 = -2.0f * c * c + 1.0f; result.M34 = 0.0f;
			result.M41 = -2.0f * a * d; result.M42 = -2.0f * b * d; result.M43 = -2.0f * c * d; result.M44 = 1.0f;
			return result;
		}
		/// <summary>
		/// Row i of the 4×4 block pairs plane coefficient i with every light component. A row
		/// vector v therefore becomes dot·v − (v·P)·L, so points already on the plane stay where
		/// they are after the homogeneous divide. Test passes a w of 0 here to match
		/// Matrix.CreateShadow's Vector3 light.
		/// </summary>
		static Matrix MatrixCreateShadow(Vector4 lightDirection, float a, float b, float c, float d)
		{
			float inverseLength = (float)(1.0 / System.Math.Sqrt(a * a + b * b + c * c));
			a *= inverseLength;
			b *= inverseLength;
			c *= inverseLength;
			d *= inverseLength;
			float dot = Vector4.Dot(lightDirection, new Vector4(a, b, c, d));
			Vector4 negatedLight = -lightDirection;
			Matrix result = new Matrix();
			result.M11 = (a * negatedLight.X) + dot; result.M21 = b * negatedLight.X; result.M31 = c * negatedLight.X; result.M41 = d * negatedLight.X;
			result.M12 = a * negatedLight.Y; result.M22 = (b * negatedLight.Y) + dot; result.M32 = c * negatedLight.Y; result.M42 = d * negatedLight.Y;
			result.M13 = a * negatedLight.Z; result.M23 = b * negatedLight.Z; result.M33 = (c * negatedLight.Z) + dot; result.M43 = d * negatedLight.Z;
			result.M14 = a * negatedLight.W; result.M24 = b * negatedLight.W; result.M34 = c * negatedLight.W; result.M44 = (d * negatedLight.W) + dot;
			return result;
		}
		#endregion

		#region テスト関数
		/// <summary>
		///		近いと判断します
		/// </summary>
		static bool isNearZero(float v)
		{
			// Uses a fixed absolute threshold, so large values whose difference is only relatively
			// small can still fail the check.
			if (Math.Abs(v) < 0.00001f)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		///		近いと判断します
		/// </summary>
		static bool isNearZeroVector2(Vector2 v)
		{
			// A vector counts as near zero only when every component passes isNearZero.
			return isNearZero(v.X) && isNearZero(v.Y);
		}
		/// <summary>
		///		近いと判断します
		/// </summary>
		static bool isNearZeroVector3(Vector3 v)
		{
			return isNearZero(v.X) && isNearZero(v.Y) && isNearZero(v.Z);
		}
		/// <summary>
		///		近いと判断します
		/// </summary>
		static bool isNearZeroVector4(Vector4 v)
		{
			return isNearZero(v.X) && isNearZero(v.Y) && isNearZero(v.Z) && isNearZero(v.W);
		}
		/// <summary>
		///		近いと判断します
		/// </summary>
		static bool isNearZeroQuaternion(Quaternion v)
		{
			return isNearZero(v.X) && isNearZero(v.Y) && isNearZero(v.Z) && isNearZero(v.W);
		}
		/// <summary>
		///		近いと判断します
		/// </summary>
		static bool isNearZeroMatrix(Matrix m)
		{
			return isNearZero(m.M11) && isNearZero(m.M12) && isNearZero(m.M13) && isNearZero(m.M14)
					 && isNearZero(m.M21) && isNearZero(m.M22) && isNearZero(m.M23) && isNearZero(m.M24)
					 && isNearZero(m.M31) && isNearZero(m.M32) && isNearZero(m.M33) && isNearZero(m.M34)
					 && isNearZero(m.M41) && isNearZero(m.M42) && isNearZero(m.M43) && isNearZero(m.M44);
		}
		/// <summary>
		///		テストします
		/// </summary>
		static public void Test()
		{
			{
				Vector3 v1 = new Vector3(1f, 2f, 3f);
				Vector3 v2 = new Vector3(5f, 8f, 13f);
				isNearZeroVector3(v1 * v2 + v2 / v1 - Vector3.Cross(v1, v2) - new Vector3(8f, 18f, 45.33333f));
				isNearZeroVector3(v1 * v2.Length() + v1 / v2.LengthSquared() - new Vector3(16.06625f, 32.13251f, 48.19876f));
				isNearZeroVector3(Vector3.Lerp(v1, v2, 0.333f) - new Vector3(2.332f, 3.998f, 6.33f));
				isNearZeroVector3(Vector3.Clamp(v2, new Vector3(1f, 1f, 1f), new Vector3(10f, 10f, 10f)) - new Vector3(5f, 8f, 10f));
				isNearZeroVector3(Vector3.Min(Vector3.Max(new Vector3(1f, 1f, 1f), v2), new Vector3(10f, 10f, 10f)) - new Vector3(5f, 8f, 10f));
				isNearZeroVector3(new Vector3(Vector3.Distance(v1, v2), Vector3.DistanceSquared(v1, v2), Vector3.Dot(v1, v2)) - new Vector3(12.32883f, 152f, 60f));
				isNearZeroVector3(Vector3.Normalize(v1) - new Vector3(0.2672612f, 0.5345225f, 0.8017837f));
				// Rotating (1, 2, 3) a quarter turn about Y gives (3, 2, −1), and the translation
				// then gives (2, 4, −3). TransformNormal skips the translation, so it yields (3,
				// 2, −1).
				var mat = Matrix.CreateRotationY(FMath.PI / 2f) * Matrix.CreateTranslation(-1f, 2f, -2f);
				isNearZeroVector3(Vector3.Transform(v1, mat) - new Vector3(2f, 4f, -3f));
				isNearZeroVector3(Vector3.TransformNormal(v1, mat) - new Vector3(3f, 2f, -1));
				isNearZeroVector3(Vector3.Transform(v1, Matrix.CreateRotationX(FMath.PI / 3f)) - new Vector3(1f, -1.598076f, 3.232051f));
				isNearZeroVector3(Vector3.Transform(v1, Matrix.CreateRotationZ(FMath.PI / 4f)) - new Vector3(-0.7071068f, 2.12132f, 3f));
				isNearZeroVector3(Vector3.Transform(v1, Matrix.CreateScale(1f, 2f, 3f)) - new Vector3(1f, 4f, 9f));
				isNearZeroVector3(Vector3.Transform(v1, Matrix.Transpose(mat)) - new Vector3(-3f, 2f, 1f));
				isNearZeroVector3(Vector3.Transform(v1, Matrix.Invert(mat)) - new Vector3(-5f, 0f, 2f));
				isNearZeroVector3(Vector3.Transform(v1, (mat * mat) - (mat + mat)) - new Vector3(-8f, -2f, 2f));
			}
			{
				Vector4 v1 = new Vector4(1f, 2f, 3f, 1f);
				Vector4 v2 = new Vector4(5f, 8f, 13f, 1f);
				isNearZeroVector4(v1 * v2 + v2 / v1 - new Vector4(10f, 20f, 43.33333f, 2f));
				isNearZeroVector4(v1 * v2.Length() + v1 / v2.LengthSquared() - new Vector4(16.09734f, 32.19468f, 48.29202f, 16.09734f));
				isNearZeroVector4(Vector4.Lerp(v1, v2, 0.333f) - new Vector4(2.332f, 3.998f, 6.33f, 1f));
				isNearZeroVector4(Vector4.Clamp(v2, new Vector4(1f, 1f, 1f, 1f), new Vector4(10f, 10f, 10f, 1f)) - new Vector4(5f, 8f, 10f, 1f));
				isNearZeroVector4(Vector4.Min(Vector4.Max(new Vector4(1f, 1f, 1f, 1f), v2), new Vector4(10f, 10f, 10f, 1f)) - new Vector4(5f, 8f, 10f, 1f));
				isNearZeroVector4(new Vector4(Vector4.Distance(v1, v2), Vector4.DistanceSquared(v1, v2), Vector4.Dot(v1, v2), 1) - new Vector4(12.32883f, 152f, 61f, 1f));
				isNearZeroVector4(Vector4.Normalize(v1) - new Vector4(0.2582f, 0.5164f, 0.7746f, 0.2582f));
				var mat = Matrix.CreateRotationY(FMath.PI / 2f) * Matrix.CreateTranslation(-1f, 2f, -2f);
				isNearZeroVector4(Vector4.Transform(v1, mat) - new Vector4(2f, 4f, -3f, 1f));
			}
			{
				Vector2 v1 = new Vector2(1f, 2f);
				Vector2 v2 = new Vector2(3f, 5f);
				isNearZeroVector2(v1 * v2 + v2 / v1 - new Vector2(6f, 12.5f));
				isNearZeroVector2(v1 * v2.Length() + v1 / v2.LengthSquared() - new Vector2(5.860363f, 11.72073f));
				isNearZeroVector2(Vector2.Lerp(v1, v2, 0.333f) - new Vector2(1.666f, 2.999f));
				isNearZeroVector2(Vector2.Clamp(v2, new Vector2(1f, 1f), new Vector2(10f, 10f)) - new Vector2(3f, 5f));
				isNearZeroVector2(Vector2.Min(Vector2.Max(new Vector2(1f, 1f), v2), new Vector2(10f, 10f)) - new Vector2(3f, 5f));
				isNearZeroVector2(new Vector2(Vector2.Distance(v1, v2), Vector2.DistanceSquared(v1, v2) + Vector2.Dot(v1, v2)) - new Vector2(3.60555f, 26f));
				isNearZeroVector2(Vector2.Normalize(v1) - new Vector2(0.4472136f, 0.8944272f));
				var mat = Matrix.CreateRotationY(FMath.PI / 2f) * Matrix.CreateTranslation(-1f, 2f, -2f);
				isNearZeroVector2(Vector2.Transform(v1, mat) - new Vector2(-1f, 4f));
				isNearZeroVector2(Vector2.TransformNormal(v1, mat) - new Vector2(0, 2f));
			}
			{
				Quaternion q1 = new Quaternion(1f, 2f, 3f, 5f);
				Quaternion q2 = new Quaternion(8f, 13f, 21f, 34f);
				isNearZeroQuaternion(q1 * q2 + q1 / q2 - new Quaternion(76.99508f, 136f, 204f, 73.1459f));
				isNearZeroQuaternion(Quaternion.Inverse(q1) - new Quaternion(-0.02564103f, -0.05128205f, -0.07692308f, 0.1282051f));
				isNearZeroQuaternion(Quaternion.Lerp(q1, q2, 0.222f) - new Quaternion(0.1779343f, 0.3094692f, 0.4874035f, 0.7968727f));
				isNearZeroQuaternion(QuaternionLerp(q1, q2, 0.222f) - new Quaternion(0.1779343f, 0.3094692f, 0.4874035f, 0.7968727f));
				Random r = new Random();
				// NextDouble gives components in [0, 1), so the dot of each random pair is never
				// negative. These 1000 draws therefore exercise only the unflipped paths of both
				// slerp versions.
				for (int i = 0; i < 1000; i++)
				{
					var qq1 = new Quaternion((float)r.NextDouble(), (float)r.NextDouble(), (float)r.NextDouble(), (float)r.NextDouble());
					var qq2 = new Quaternion((float)r.NextDouble(), (float)r.NextDouble(), (float)r.NextDouble(), (float)r.NextDouble());
					var t = (float)r.NextDouble();
					isNearZeroQuaternion(Quaternion.Slerp(qq1, qq2, t) - QuaternionSlerp(qq1, qq2, t));
				}
				isNearZeroQuaternion(Quaternion.Normalize(q1) - new Quaternion(0.1601282f, 0.3202563f, 0.4803845f, 0.8006408f));
				isNearZeroQuaternion(Quaternion.Slerp(q1, q2, 0.4f) - new Quaternion(3.8f, 6.4f, 10.2f, 16.6f));
				isNearZeroQuaternion(QuaternionSlerp(q1, q2, 0.4f) - new Quaternion(3.8f, 6.4f, 10.2f, 16.6f));
				isNearZeroQuaternion(q1 * Quaternion.Dot(q1, q2) - new Quaternion(267f, 534f, 801f, 1335f));
				var mat = Matrix.CreateFromQuaternion(q1);
				isNearZeroVector3(Vector3.Transform(new Vector3(3, 2, 1), mat) - new Vector3(-101f, 66f, -7f));
				isNearZeroQuaternion(Quaternion.CreateFromYawPitchRoll(0.1f, 0.2f, 0.3f) - new Quaternion(0.1060205f, 0.0342708f, 0.1435722f, 0.9833475f));
				isNearZeroQuaternion(Quaternion.CreateFromYawPitchRoll(0.1f, 0.2f, 0.3f) - QuaternionCreateFromYawPitchRoll(0.1f, 0.2f, 0.3f));
				isNearZeroQuaternion(Quaternion.CreateFromAxisAngle(new Vector3(1f, 2f, 3f), 0.3f) - new Quaternion(0.1494381f, 0.2988763f, 0.4483144f, 0.9887711f));
				isNearZeroQuaternion(Quaternion.CreateFromRotationMatrix(Matrix.CreateRotationZ(0.44879895f)) - new Quaternion(0f, 0f, 0.2225209f, 0.9749279f));
			}
			{
				isNearZeroMatrix(Matrix.CreateBillboard(new Vector3(-1f, 2f, 3f), new Vector3(4f, -3f, -2f), new Vector3(0, 1, 0), new Vector3(1, 0, 0)) - MatrixCreateBillboard(new Vector3(-1f, 2f, 3f), new Vector3(4f, -3f, -2f), new Vector3(0, 1, 0), new Vector3(1, 0, 0)));
				// The transpose is needed because MatrixCreateLookAt keeps its translation in the
				// fourth column.
				isNearZeroMatrix(Matrix.CreateLookAt(new Vector3(1f, -2f, 3f), new Vector3(2f, 3f, -2f), new Vector3(0, 1, 0)) - Matrix.Transpose(MatrixCreateLookAt(new Vector3(1f, -2f, 3f), new Vector3(2f, 3f, -2f), new Vector3(0, 1, 0))));
				isNearZeroMatrix(Matrix.CreateOrthographic(640, 480, 1, 10000) - MatrixCreateOrthographic(640, 480, 1, 10000));
				isNearZeroMatrix(Matrix.CreateOrthographicOffCenter(10, 100, 20, 200, 1, 10000) - MatrixCreateOrthographicOffCenter(10, 100, 20, 200, 1, 10000));
				isNearZeroMatrix(Matrix.CreateReflection(new Plane(1, 2, 3, 4)) - MatrixCreateReflection(1, 2, 3, 4));
				// The Vector4 light has w = 0, which makes it match the Vector3 overload of
				// Matrix.CreateShadow.
				isNearZeroMatrix(Matrix.CreateShadow(new Vector3(1, 2, 3), new Plane(1, 2, 3, 4)) - MatrixCreateShadow(new Vector4(1, 2, 3, 0), 1, 2, 3, 4));
			}
		}
		#endregion

	}
}
