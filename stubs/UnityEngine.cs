// Stand-in for the engine's API (UnityEngine): only the members that src/, example/ and tests/ call.
using System;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	public struct Vector4
	{
		public float x, y, z, w;
		public static Vector4 zero => new Vector4();
	}

	public static class Mathf
	{
		public static float Abs(float f) => Math.Abs(f);
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Sign(float f) => f >= 0f ? 1f : -1f;
		public static float Min(float a, float b) => Math.Min(a, b);
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}

	public static class Time
	{
		public static float fixedDeltaTime = 0.02f;
	}

	/// <summary>A named pose: position, its own axes and local rotation in degrees.</summary>
	public class Transform
	{
		public string name;
		public Vector3 position;
		public Vector3 right = new Vector3(1, 0, 0), up = new Vector3(0, 1, 0), forward = new Vector3(0, 0, 1);
		/// <summary>
		/// Setting localEulerAngles here leaves right, up and forward unchanged, so
		/// InverseTransformDirection ignores it. In Unity those axes follow the rotation.
		/// </summary>
		public Vector3 localEulerAngles;

		/// <summary>The world direction in this transform's own axes.</summary>
		public Vector3 InverseTransformDirection(Vector3 d) => new Vector3(Dot(d, right), Dot(d, up), Dot(d, forward));

		static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
	}

	public class Rigidbody
	{
		public Vector3 velocity;
	}
}
