// Stand-in for UnityEngine.EventSystems: UIBehaviour, the event data classes and the pointer/drag handler interfaces. There is no event system, raycasting or input: handlers are only called by code.
namespace UnityEngine.EventSystems
{
	/// <summary>Unity's UI base; declares no messages so that subclasses' own Awake/Update are found by name.</summary>
	public class UIBehaviour : MonoBehaviour
	{
	}

	public class BaseEventData
	{
	}

	public class PointerEventData : BaseEventData
	{
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
