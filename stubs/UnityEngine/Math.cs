// Stand-in for the Unity engine: vectors, rectangles, matrices and the math helpers the project calls.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z = 0f)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero
		{
			get { return new Vector3(0, 0, 0); }
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, float f)
		{
			return new Vector3(a.x * f, a.y * f, a.z * f);
		}

		public static Vector3 operator /(Vector3 a, float f)
		{
			return new Vector3(a.x / f, a.y / f, a.z / f);
		}

		public override string ToString()
		{
			// Parts print with default float formatting here, while Unity's Vector3.ToString
			// rounds each part to a fixed number of decimals.
			return "(" + x + ", " + y + ", " + z + ")";
		}
	}

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 extents
		{
			get { return size / 2f; }
		}
	}

	public struct Matrix4x4
	{
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;
		public float m30, m31, m32, m33;

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 m = new Matrix4x4();
				m.m00 = m.m11 = m.m22 = m.m33 = 1;
				return m;
			}
		}

		public Vector3 MultiplyPoint(Vector3 p)
		{
			float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
			return new Vector3(
				(m00 * p.x + m01 * p.y + m02 * p.z + m03) / w,
				(m10 * p.x + m11 * p.y + m12 * p.z + m13) / w,
				(m20 * p.x + m21 * p.y + m22 * p.z + m23) / w);
		}
	}

	public static class Mathf
	{
		public static float Floor(float f)
		{
			return (float)Math.Floor(f);
		}

		public static float Round(float f)
		{
			return (float)Math.Round(f, MidpointRounding.ToEven);
		}

		public static float Abs(float f)
		{
			return Math.Abs(f);
		}

		public static int Abs(int i)
		{
			return Math.Abs(i);
		}

		public static int Min(int a, int b)
		{
			return Math.Min(a, b);
		}
	}

	public static class Random
	{
		private static System.Random generator = new System.Random();

		public static void InitState(int seed)
		{
			// Seeding builds a new System.Random, so a seed repeats its sequence here, but not the
			// values Unity's own generator gives for that seed.
			generator = new System.Random(seed);
		}

		/* min inclusive, max exclusive */
		public static int Range(int min, int max)
		{
			return max <= min ? min : generator.Next(min, max);
		}

		/* both ends inclusive */
		public static float Range(float min, float max)
		{
			return min + (float)generator.NextDouble() * (max - min);
		}
	}
}
