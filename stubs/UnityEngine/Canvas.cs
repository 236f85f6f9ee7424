// Stand-in for UnityEngine.Canvas, RenderMode and CanvasGroup: hold the values the game sets and reads back (CanvasGroup alpha starts at 1); nothing is drawn.
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2,
	}

	public class Canvas : Behaviour
	{
		[SerializeField] private Camera _worldCamera;
		private int _sortingOrder;
		private bool _overrideSorting;
		private RenderMode _renderMode = RenderMode.ScreenSpaceOverlay;

		public Camera worldCamera { get { return _worldCamera; } set { _worldCamera = value; } }
		public int sortingOrder { get { return _sortingOrder; } set { _sortingOrder = value; } }
		public bool overrideSorting { get { return _overrideSorting; } set { _overrideSorting = value; } }
		public RenderMode renderMode { get { return _renderMode; } set { _renderMode = value; } }
	}

	public class CanvasGroup : Behaviour
	{
		private float _alpha = 1f;
		private bool _interactable = true;
		private bool _blocksRaycasts = true;
		private bool _ignoreParentGroups;

		public float alpha { get { return _alpha; } set { _alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return _interactable; } set { _interactable = value; } }
		public bool blocksRaycasts { get { return _blocksRaycasts; } set { _blocksRaycasts = value; } }
		public bool ignoreParentGroups { get { return _ignoreParentGroups; } set { _ignoreParentGroups = value; } }
	}
}
