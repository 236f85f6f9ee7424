using UnityEngine;

/// <summary>
/// The full-screen background behind the game and the daily wheel. A new background shows its
/// sprite at once; with a bundle, the location's "Background.prefab" replaces it when it has
/// loaded.
/// </summary>
public class BingoBackground : MonoBehaviour
{
	private static BingoBackground _instance;
	public static BingoBackground instance { get { return _instance; } }

	[SerializeField] private AsyncAssetImage _backgroundImage;
	[SerializeField] private CanvasGroup _canvasGroup;

	private void Awake()
	{
		_instance = this;
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// With only a sprite, the previous bundle is not loaded again.
	/// </summary>
	public void setBackground(Sprite sprite, string bundleName = null, string directory = null)
	{
		_backgroundImage.assetImage.sprite = sprite;

		if (!string.IsNullOrEmpty(bundleName))
		{
			_backgroundImage.Execute(bundleName, "Background.prefab", directory);
		}
	}

	public void show(bool shouldShow)
	{
		_canvasGroup.alpha = shouldShow ? 1f : 0f;
	}
}
