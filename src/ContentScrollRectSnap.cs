using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Vertical paging for the item grids: one page is one screen of items, page 0 at the top
/// (verticalNormalizedPosition 1).
/// </summary>
public class ContentScrollRectSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
	private const string SCROLL_TWEEN = "ContentScrollRectSnap";

	[SerializeField] private ScrollRect _scrollRect;

	private int _pageCount = 1;
	private int _currentPage;
	private bool _dragging;

	public ScrollRect scrollRect { get { return _scrollRect; } }

	/// <summary>
	/// pageCount is whole screens. resetPage goes back to the first page; otherwise the current page
	/// is kept when it still exists.
	/// </summary>
	public void init(int pageCount, bool resetPage = false)
	{
		_pageCount = Mathf.Max(1, pageCount);
		_currentPage = resetPage ? 0 : Mathf.Clamp(_currentPage, 0, _pageCount - 1);
		_dragging = false;
		LeanTween.StopByName(SCROLL_TWEEN);
	}

	/// <summary>
	/// Scrolls to the page holding the item.
	/// </summary>
	public void scrollToIndex(int itemIndex, bool instant, int itemsPerScreen)
	{
		scrollToPage(itemIndex / Mathf.Max(1, itemsPerScreen), instant);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		_dragging = true;
		LeanTween.StopByName(SCROLL_TWEEN);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (!_dragging)
		{
			return;
		}
		_dragging = false;
		int nearest = _pageCount > 1 ? Mathf.RoundToInt((1f - _scrollRect.verticalNormalizedPosition) * (_pageCount - 1)) : 0;
		scrollToPage(nearest, false);
	}

	private void scrollToPage(int page, bool instant)
	{
		_currentPage = Mathf.Clamp(page, 0, _pageCount - 1);
		float target = _pageCount > 1 ? 1f - _currentPage / (float)(_pageCount - 1) : 1f;

		LeanTween.StopByName(SCROLL_TWEEN);
		if (instant)
		{
			_scrollRect.verticalNormalizedPosition = target;
			return;
		}
		LeanTween.ValueTo(gameObject, _scrollRect.verticalNormalizedPosition, target, 0.35f, 0f).setEase(LeanTweenType.easeOutQuad).setOnUpdate((float value) => {
			_scrollRect.verticalNormalizedPosition = value;
		}).setName(SCROLL_TWEEN);
	}
}
