// Stand-in for UnityEngine.Rect: a serializable 2-D rectangle (x, y, width, height).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public Rect(Vector2 position, Vector2 size) { x = position.x; y = position.y; width = size.x; height = size.y; }

		public static Rect zero { get { return new Rect(0f, 0f, 0f, 0f); } }

		[Newtonsoft.Json.JsonIgnore] public Vector2 position { get { return new Vector2(x, y); } set { x = value.x; y = value.y; } }
		[Newtonsoft.Json.JsonIgnore] public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }
		/// <summary>
		/// center, xMin, yMin, xMax and yMax are read-only here; in Unity, setting center moves the
		/// rectangle, and setting an edge moves that edge while the opposite edge stays put.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore] public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } }
		[Newtonsoft.Json.JsonIgnore] public Vector2 min { get { return new Vector2(xMin, yMin); } }
		[Newtonsoft.Json.JsonIgnore] public Vector2 max { get { return new Vector2(xMax, yMax); } }
		[Newtonsoft.Json.JsonIgnore] public float xMin { get { return x; } }
		[Newtonsoft.Json.JsonIgnore] public float yMin { get { return y; } }
		[Newtonsoft.Json.JsonIgnore] public float xMax { get { return x + width; } }
		[Newtonsoft.Json.JsonIgnore] public float yMax { get { return y + height; } }

		public bool Contains(Vector2 point) { return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax; }
		public bool Contains(Vector3 point) { return Contains((Vector2)point); }

		public static bool operator ==(Rect lhs, Rect rhs) { return lhs.Equals(rhs); }
		public static bool operator !=(Rect lhs, Rect rhs) { return !lhs.Equals(rhs); }
		public override bool Equals(object other) { return other is Rect && Equals((Rect)other); }
		public bool Equals(Rect other) { return x == other.x && y == other.y && width == other.width && height == other.height; }
		public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
		public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
	}
}
