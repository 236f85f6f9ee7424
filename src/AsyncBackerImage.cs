using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using com.absolute.system;

/// <summary>
/// Shows a card background, loading its sprite from the streaming assets bundle once and keeping it
/// on the backer entry.
/// </summary>
[RequireComponent(typeof(Image))]
public class AsyncBackerImage : MonoBehaviour
{
	private int _backerIndex;

	private string _bundleName;
	private string _assetName;

	[SerializeField]
	private Image _backerImage;

	public void Execute(int backerIndex_)
	{
		_backerIndex = backerIndex_;

		if(_backerImage == null)
		{
			_backerImage = GetComponent<Image>();
		}

		_bundleName = MainGame.instance.backers[_backerIndex].AssetBundleName;
		// The asset name is the index followed by .prefab, e.g. index 3 loads "3.prefab".
		_assetName = _backerIndex + ".prefab";

		// A sprite already on the backer entry means it was loaded before, so no bundle lookup is
		// needed.
		if(MainGame.instance.backers[_backerIndex].sprite != null)
		{
			_backerImage.sprite = MainGame.instance.backers[_backerIndex].sprite;
			_backerImage.material = MainGame.instance.backers[_backerIndex].material;
		}
		else
		{
			LoadAsset();
		}
	}

	private void LoadAsset()
	{
		// Kept for the callback, since Execute may move this image to another backer before the
		// load ends.
		int backerIndex = _backerIndex;
		AssetBundleManager.instance.loadBundleAsset<GameObject>(_bundleName, Application.streamingAssetsPath, _assetName, (bundleObject) => {
			if (bundleObject != null)
			{
				SpriteRenderer spriteRenderer = bundleObject.GetComponent<SpriteRenderer>();

				if (spriteRenderer != null)
				{
					// Stored on the shared backer entry so later calls take the fast path.
					MainGame.instance.backers[backerIndex].sprite = spriteRenderer.sprite;
					// The image may be destroyed, or showing another backer, by the time the load ends.
					if (this == null || backerIndex != _backerIndex) return;
					_backerImage.sprite = spriteRenderer.sprite;
					_backerImage.material = MainGame.instance.backers[backerIndex].material;
				}
			}
		});
	}
}
