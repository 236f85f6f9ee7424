using UnityEngine;

/// <summary>
/// One of the loading screen's balls, popped in as the progress passes it. Login never calls show
/// for the first ball, so the first ball of the row starts out shown and the others hidden.
/// </summary>
public class LoadingBingoBall : MonoBehaviour
{
	private bool _shown;

	void Awake()
	{
		_shown = transform.GetSiblingIndex() == 0;
		transform.localScale = _shown ? Vector3.one : Vector3.zero;
	}

	public void show()
	{
		if (_shown)
		{
			return;
		}

		_shown = true;
		transform.localScale = Vector3.zero;
		LeanTween.ScaleTo(gameObject, Vector3.one, 0.5f, 0f).setEase(LeanTweenType.easeOutElastic);
	}
}
