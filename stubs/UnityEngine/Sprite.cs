// Stand-in for UnityEngine.Sprite: a texture with the rectangle and pivot it was cut with.
namespace UnityEngine
{
	public class Sprite : Object
	{
		private Texture2D _texture;
		private Rect _rect;
		private Vector2 _pivot;
		private float _pixelsPerUnit = 100f;

		public Texture2D texture { get { return _texture; } }
		public Rect rect { get { return _rect; } }
		public Vector2 pivot { get { return _pivot; } }
		public float pixelsPerUnit { get { return _pixelsPerUnit; } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite sprite = new Sprite();
			sprite._texture = texture;
			sprite._rect = rect;
			sprite._pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			sprite._pixelsPerUnit = pixelsPerUnit;
			if (texture != null) sprite.name = texture.name;
			return sprite;
		}
	}
}
