// Stand-in for UnityEngine.Renderer, SpriteRenderer and ParticleSystemRenderer: hold the material, sprite, colour and sorting the game sets; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private bool _enabled = true;
		private Material _material;
		private int _sortingOrder;
		private string _sortingLayerName = "Default";

		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public int sortingOrder { get { return _sortingOrder; } set { _sortingOrder = value; } }
		public string sortingLayerName { get { return _sortingLayerName; } set { _sortingLayerName = value; } }

		/// <summary>Like Unity, never null: a default material is made on first read.</summary>
		public Material material
		{
			get { if (_material == null) _material = new Material(); return _material; }
			set { _material = value; }
		}

		public Material sharedMaterial { get { return _material; } set { _material = value; } }
	}

	public class SpriteRenderer : Renderer
	{
		private Sprite _sprite;
		private Color _color = Color.white;

		public Sprite sprite { get { return _sprite; } set { _sprite = value; } }
		public Color color { get { return _color; } set { _color = value; } }
	}

	public class ParticleSystemRenderer : Renderer
	{
	}
}
