// Plain stand-in of the Unity engine: vectors, colours, rects, rays, Mathf and Random.
namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public static Vector2 zero = new Vector2(0, 0);
		public Vector2(float x, float y){ this.x = x; this.y = y; }
		public float sqrMagnitude { get { return x * x + y * y; } }
		public void Normalize(){
			float m = Mathf.Sqrt(sqrMagnitude);
			this = m > 1e-5f ? new Vector2(x / m, y / m) : zero;
		}
		public static float Dot(Vector2 a, Vector2 b){ return a.x * b.x + a.y * b.y; }
		public static Vector2 operator +(Vector2 a, Vector2 b){ return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b){ return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float f){ return new Vector2(a.x * f, a.y * f); }
	}

	public struct Vector3 {
		public float x, y, z;
		public static Vector3 zero = new Vector3(0, 0, 0);
		public static Vector3 down = new Vector3(0, -1, 0);
		public Vector3(float x, float y, float z){ this.x = x; this.y = y; this.z = z; }
		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return Mathf.Sqrt(sqrMagnitude); } }
		public void Normalize(){
			float m = magnitude;
			this = m > 1e-5f ? this * (1 / m) : zero;
		}
		public static float Dot(Vector3 a, Vector3 b){ return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 operator +(Vector3 a, Vector3 b){ return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b){ return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float f){ return new Vector3(a.x * f, a.y * f, a.z * f); }
		/// <summary>
		/// Any index other than 0 or 1 gives z here, while Unity throws for an index outside 0 to
		/// 2.
		/// </summary>
		public float this[int i] { get { return i == 0 ? x : i == 1 ? y : z; } }
	}

	public struct Quaternion {
		/// <summary>
		/// This struct has no components, so identity holds no rotation data, unlike Unity's
		/// identity with w equal to 1.
		/// </summary>
		public static Quaternion identity = new Quaternion();
	}

	public struct Color {
		public float r, g, b, a;
		public static Color black = new Color(0, 0, 0), white = new Color(1, 1, 1), gray = new Color(0.5f, 0.5f, 0.5f);
		public static Color red = new Color(1, 0, 0), blue = new Color(0, 0, 1);
		public Color(float r, float g, float b, float a = 1){ this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color operator *(Color c, float f){ return new Color(c.r * f, c.g * f, c.b * f, c.a * f); }
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height){ this.x = x; this.y = y; this.width = width; this.height = height; }
		public bool Contains(Vector2 p){ return p.x >= x && p.x < x + width && p.y >= y && p.y < y + height; }
		/// <summary>
		/// Plain comma-separated numbers here, not Unity's bracketed form labelled with x, y, width
		/// and height.
		/// </summary>
		public override string ToString(){ return x + "," + y + "," + width + "," + height; }
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction){ this.origin = origin; this.direction = direction; }
	}

	public struct RaycastHit {
		public Collider collider;
		public float distance;
		public Vector3 point;
	}

	public static class Mathf {
		public const float Infinity = float.PositiveInfinity;
		public static float Sqrt(float f){ return (float)System.Math.Sqrt(f); }
		public static float Min(float a, float b){ return a < b ? a : b; }
		public static int Min(int a, int b){ return a < b ? a : b; }
		public static int Max(int a, int b){ return a > b ? a : b; }
		public static float Clamp(float v, float min, float max){ return v < min ? min : v > max ? max : v; }
	}

	public static class Random {
		static System.Random rnd = new System.Random();
		public static float Range(float min, float max){ return min + (float)rnd.NextDouble() * (max - min); }
		// int version: max is excluded
		public static int Range(int min, int max){ return max > min ? rnd.Next(min, max) : min; }
	}
}
