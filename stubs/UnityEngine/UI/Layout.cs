// Stand-in for UnityEngine.UI.LayoutGroup and GridLayoutGroup: hold the cell size and spacing the game sets and reads back; no layout is computed.
namespace UnityEngine.UI
{
	public class LayoutGroup : EventSystems.UIBehaviour
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);
		[SerializeField] private Vector2 m_Spacing = Vector2.zero;

		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
	}
}
