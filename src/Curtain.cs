/*
 * Persistent singleton curtain built from a top panel and three panel pairs. openCurtain slides
 * the pairs outward in stages and then raises the top. closeCurtain does the reverse and shows the
 * canvas group before it starts.
 */
using UnityEngine;

public class Curtain : MonoBehaviour
{
	private static Curtain _instance;
	public static Curtain instance { get { return _instance; } }

	[SerializeField] private RectTransform curtainTop;
	[SerializeField] private RectTransform curtainLeft;
	[SerializeField] private RectTransform curtainLeftMiddle;
	[SerializeField] private RectTransform curtainLeftCenter;
	[SerializeField] private RectTransform curtainRight;
	[SerializeField] private RectTransform curtainRightMiddle;
	[SerializeField] private RectTransform curtainRightCenter;
	[SerializeField] private CanvasGroup _canvasGroup;

	/// <summary>
	/// Set for the length of an open or close animation. Any open or close call made meanwhile
	/// returns at once, and its onComplete is never invoked.
	/// </summary>
	private bool _animating = false;

	private void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
			// The first instance survives scene loads, and any later copy destroys its whole
			// GameObject.
			DontDestroyOnLoad(this);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public void openCurtain(System.Action onComplete = null)
	{
		if (_animating)
		{
			return;
		}

		_animating = true;
		// Delays step by 0.25 seconds from the center pair outward, so the top begins at 0.75
		// seconds and finishes at 1.75 seconds.
		LeanTween.moveX(curtainLeftCenter, -1400, 1.0f).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.moveX(curtainRightCenter, 1400, 1.0f).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.moveX(curtainLeftMiddle, -1000, 1.0f).setDelay(.25f).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.moveX(curtainRightMiddle, 1000, 1.0f).setDelay(.25f).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.moveX(curtainLeft, -900, 1.0f).setDelay(.5f).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.moveX(curtainRight, 900, 1.0f).setDelay(.5f).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.moveY(curtainTop, 250, 1.0f).setDelay(.75f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
		{
			_animating = false;
			// The canvas is made transparent once fully open, so the moved panels stay invisible
			// until closeCurtain shows them again.
			show(false);
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	public void show(bool shouldShow)
    {
		// Only alpha changes here, so visibility is toggled without touching the canvas group's
		// interactable or raycast settings.
		_canvasGroup.alpha = shouldShow ? 1f : 0f;
    }

	public void closeCurtain(System.Action onComplete = null)
	{
		if (_animating)
		{
			return;
		}

		// The curtain is made visible before the panels move back, so the closing motion can be
		// seen.
		show(true);
		_animating = true;

		LeanTween.moveY(curtainTop, 0, 1.0f).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.moveX(curtainLeft, 0, 1.0f).setDelay(.25f).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.moveX(curtainRight, 0, 1.0f).setDelay(.25f).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.moveX(curtainLeftMiddle, 0, 1.0f).setDelay(.5f).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.moveX(curtainRightMiddle, 0, 1.0f).setDelay(.5f).setEase(LeanTweenType.easeInOutQuad);
		// The center pair starts at 0.5 seconds and takes 1.25 seconds, finishing last at 1.75
		// seconds, so its tween carries the completion callback.
		LeanTween.moveX(curtainLeftCenter, 0, 1.25f).setDelay(.5f).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.moveX(curtainRightCenter, 0, 1.25f).setDelay(.5f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(()=>
		{
			_animating = false;
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}
}
