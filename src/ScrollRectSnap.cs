using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using com.absolute.data;

/// <summary>
/// Snaps the lobby's horizontal location scroll view to one card at a time. Card i sits at the
/// normalized position i / (count - 1), i being the location's currentDisplayIndex. Scrolls end
/// within 0.35 s, as callers tap the card 0.5 s later.
/// </summary>
public class ScrollRectSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
	private const string SCROLL_TWEEN = "ScrollRectSnap";

	[SerializeField] private ScrollRect _scrollRect;
	[SerializeField] private ParticleSystem _fireworks;

	private bool _initialized;
	private int _currentIndex;
	private bool _dragging;

	public int currentIndex { get { return _currentIndex; } }

	private int itemCount { get { return DownloadManager.instance.locations.Count; } }

	/// <summary>
	/// force rebuilds after the locations change; otherwise only the first call places the view.
	/// </summary>
	public void init(bool force = false)
	{
		if (_initialized && !force)
		{
			return;
		}

		_initialized = true;
		_currentIndex = Mathf.Clamp(_currentIndex, 0, Mathf.Max(0, itemCount - 1));
		LeanTween.StopByName(SCROLL_TWEEN);
		_scrollRect.horizontalNormalizedPosition = positionOf(_currentIndex);
	}

	public void scrollToLocation(LocationContext.Location location, bool fireworks = false)
	{
		LocationContext context = DownloadManager.instance.locations.Find(l => l.location == location);
		scrollToIndex(context != null ? context.currentDisplayIndex : 0, fireworks);
	}

	/// <summary>
	/// Fireworks celebrate the return from a round.
	/// </summary>
	public void scrollToIndex(int index, bool fireworks = false)
	{
		_currentIndex = Mathf.Clamp(index, 0, Mathf.Max(0, itemCount - 1));

		LeanTween.StopByName(SCROLL_TWEEN);
		LeanTween.ValueTo(gameObject, _scrollRect.horizontalNormalizedPosition, positionOf(_currentIndex), 0.35f, 0f).setEase(LeanTweenType.easeOutQuad).setOnUpdate((float value) => {
			_scrollRect.horizontalNormalizedPosition = value;
		}).setName(SCROLL_TWEEN);

		if (fireworks)
		{
			showFireworks();
		}
	}

	void Update()
	{
		// The nearest card is the current one while the player drags.
		if (_dragging)
		{
			_currentIndex = nearestIndex();
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		_dragging = true;
		LeanTween.StopByName(SCROLL_TWEEN);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		_dragging = false;
		scrollToIndex(nearestIndex());
	}

	private float positionOf(int index)
	{
		return itemCount > 1 ? index / (float)(itemCount - 1) : 0f;
	}

	private int nearestIndex()
	{
		if (itemCount <= 1)
		{
			return 0;
		}
		return Mathf.Clamp(Mathf.RoundToInt(_scrollRect.horizontalNormalizedPosition * (itemCount - 1)), 0, itemCount - 1);
	}

	private void showFireworks()
	{
		_fireworks.Play();
		SoundManager.instance.playSound(SoundManager.Sound.FIREWORK_SHOOT_1);
		Utils.leanSetTimeout(0.5f, () => {
			SoundManager.instance.playSound(SoundManager.Sound.FIREWORK_EXPLODE_1);
			SoundManager.instance.playSound(SoundManager.Sound.FIREWORK_CRACKLE_1);
		}, gameObject);
	}
}
