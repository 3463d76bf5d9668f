// Stands in for the Sharp3D.Math library: the 2D/3D vectors, the 2D ray and the distance helper the
// program uses.
using System;

namespace Sharp3D.Math.Core
{
	[Serializable]
	public struct Vector2F
	{
		public float X, Y;
		public Vector2F(float x, float y) { X = x; Y = y; }
		public float GetLength() { return (float)System.Math.Sqrt(X * X + Y * Y); }
		public static Vector2F operator +(Vector2F a, Vector2F b) { return new Vector2F(a.X + b.X, a.Y + b.Y); }
		public static Vector2F operator -(Vector2F a, Vector2F b) { return new Vector2F(a.X - b.X, a.Y - b.Y); }
		public static Vector2F operator *(Vector2F a, float f) { return new Vector2F(a.X * f, a.Y * f); }
	}

	[Serializable]
	public struct Vector3D
	{
		public double X, Y, Z;
		public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }
		public double GetLength() { return System.Math.Sqrt(X * X + Y * Y + Z * Z); }
		public static Vector3D operator -(Vector3D a, Vector3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
	}

	public static class DistanceMethods
	{
		public static float Distance(Vector2F a, Vector2F b) { return (a - b).GetLength(); }
	}
}

namespace Sharp3D.Math.Geometry2D
{
	using Sharp3D.Math.Core;

	[Serializable]
	public struct Ray
	{
		public Vector2F Origin;
		public Vector2F Direction;
		public Ray(Vector2F origin, Vector2F direction) { Origin = origin; Direction = direction; }
		public Vector2F GetPointOnRay(float t) { return Origin + Direction * t; }
	}
}
