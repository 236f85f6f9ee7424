using UnityEngine;

/// <summary>
/// One of the loading screen's balls, popped in once as the progress passes it. Login never calls
/// show for the first ball, so a ball starts out as the scene left it (shown) and only show hides
/// it for the pop.
/// </summary>
public class LoadingBingoBall : MonoBehaviour
{
	private bool _popped;

	public void show()
	{
		if (_popped)
		{
			return;
		}

		_popped = true;
		transform.localScale = Vector3.zero;
		LeanTween.ScaleTo(gameObject, Vector3.one, 0.5f, 0f).setEase(LeanTweenType.easeOutElastic);
	}
}
