/*
 * Displays a location's postcard as a two-sided card: the front is the image, and the back is text
 * with the user's name put in for "{username}". init stores the context and sets the front side,
 * then bindUI hides the card and starts loading the texture. Downloaded levels load it from the
 * cache and others from an asset bundle; loadPostcardImage then sets the sprite and scales the
 * card in. A card is locked while this location's stamp isn't done, which greys the image and
 * blocks flipping. A flip rotates on X to 90°, swaps which side is active, then rotates back.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.absolute.data;

public class PostcardDisplay : MonoBehaviour {
	LocationContext _locationContext;

	[SerializeField]
	GameObject _lockIcon;
	[SerializeField]
	GameObject _loadingSpinner;
	[SerializeField]
	TMP_Text _backingText;
	[SerializeField]
	RectTransform _rect;
	[SerializeField]
	Image _postcardImage;

	bool _showingFront;
	bool _showing;
	bool _animatingFlip;

	bool _interactable = true;
	public bool interactable {
		get { return _interactable; }
		set { _interactable = value; }
	}

	int _showTweenId = -1;
	int _rotateTweenId = -1;
	
	/// <summary>
	/// The location enum value minus one is the stamp index, so location 1 reads stamp 0.
	/// </summary>
	public bool isLocked {
		get {
			int locationContextIndex = (int)_locationContext.location - 1;
			return !UserInfo.instance.Stamps.getOrCreateContextByLocationIndex(locationContextIndex).done;
		}
	}

	private void Awake() {
		// create an instance of the grayscale material.
		_postcardImage.material = new Material(_postcardImage.material);
	}

	/// <summary>
	/// The per-instance material copied in Awake belongs to this component, so it is destroyed with
	/// it.
	/// </summary>
	private void OnDestroy() {
		Destroy(_postcardImage.material);
	}

	public void init(LocationContext locationContext) {
		LeanTween.Stop(_showTweenId);

		_locationContext = locationContext;

		if (_backingText != null) {
			string postcardCard = _locationContext.postcardContext.postcardText.Replace("{username}", UserInfo.instance.Name);
			_backingText.text = postcardCard;
		}


		switchSide(true, instant: true);
		bindUI();
	}

	/// <summary>
	/// Scales between 0 and 1 over 0.25s, and a non-instant call for the current state is skipped.
	/// _showing only changes when the tween completes, so a call made mid-tween compares against
	/// the old state. Growing uses easeOutQuad and shrinking uses easeOutElastic.
	/// </summary>
	void show(bool shouldShow, bool instant = false, System.Action onComplete = null) {
		float scale = shouldShow ? 1f : 0f;
		if (shouldShow == _showing && !instant) {
			return;
		}

		LeanTween.Stop(_showTweenId);

		LeanTweenType easeType = shouldShow ? LeanTweenType.easeOutQuad : LeanTweenType.easeOutElastic;

		if (instant) {
			_rect.localScale = Vector3.one * scale;
			_showing = shouldShow;
			onComplete?.Invoke();
			return;
		}

		LeanTween.Stop(_showTweenId);
		_showTweenId = LeanTween.ScaleTo(_rect.gameObject, Vector3.one * scale, 0.25f).setEase(easeType).setOnComplete(() => {
			_showing = shouldShow;
			onComplete?.Invoke();
		}).uniqueId;
	}

	void switchSide(bool showFront, bool instant = false) {
		// Returns early if the card is already on the requested side or a flip is running, so
		// clicks during a flip are dropped.
		if (_showingFront == showFront || _animatingFlip) {
			return;
		}

		_showingFront = showFront;

		if (instant) {
			if (_backingText != null) {
				_backingText.gameObject.SetActive(!_showingFront);
			}
			_postcardImage.gameObject.SetActive(_showingFront);
			return;
		}

		_animatingFlip = true;
		LeanTween.Stop(_rotateTweenId);
		transform.localEulerAngles = Vector3.zero;
		// The first half turns the card edge-on at 90°, where swapping the active side can't be
		// seen. The second half, delayed 0.25s, turns it back to 0. _rotateTweenId ends up holding
		// only the second tween's id.
		_rotateTweenId = LeanTween.RotateXTo(gameObject, 90f, 0.25f).setEase(LeanTweenType.linear).setOnComplete(() => {
			if (_backingText != null) {
				_backingText.gameObject.SetActive(!_showingFront);
			}
			_postcardImage.gameObject.SetActive(_showingFront);
		}).uniqueId;
		_rotateTweenId = LeanTween.RotateXTo(gameObject, 0f, 0.25f).setEase(LeanTweenType.linear).setDelay(0.25f).setOnComplete(() => {
			_animatingFlip = false;
		}).uniqueId;
	}


	void bindUI() {


		_loadingSpinner.SetActive(true);
		show(false, instant: true);
		if (_locationContext.isDownloadedLevel) {
			CacheManager.instance.getPostcardTexture(_locationContext.downloadableLocationContext, (Texture2D postcardTexture) => {
				loadPostcardImage(Utils.spriteFromTexture(postcardTexture));
			});
		} else {
			AssetBundleManager.instance.loadBundleAsset<Texture2D>(_locationContext.postcardBundleName, Application.streamingAssetsPath, "Postcard.png", (Texture2D postcardTexture) => {
				// this != null uses Unity's destroyed-object check, so a texture arriving after
				// this display is gone is ignored. A null texture leaves the spinner on and the
				// card hidden.
				if (postcardTexture != null && this != null) {
					loadPostcardImage(Utils.spriteFromTexture(postcardTexture));
				}
			});
		}


		// Set up the lock state.
		if (isLocked) {
			_lockIcon.SetActive(true);
			// Locked cards get full grayscale and a dark tint of 70,70,70, while unlocked ones get
			// none and plain white.
			_postcardImage.material.SetFloat("_GrayScaleAmount", 1f);
			_postcardImage.color = new Color32(70, 70, 70, 255);
		} else {
			_lockIcon.SetActive(false);
			_postcardImage.material.SetFloat("_GrayScaleAmount", 0f);
			_postcardImage.color = Color.white;
		}
	}

	public void loadPostcardImage(Sprite postcardSprite) {
		_postcardImage.sprite = postcardSprite;
		_loadingSpinner.SetActive(false);
		show(true);
	}

	public void onClick() {
		if (_animatingFlip || !_interactable) {
			return;
		}

		// The bounce plays even on a locked card, but a locked card never flips.
		Utils.bounce(gameObject, Vector3.one);

		if (isLocked) {
			return;
		}

		switchSide(!_showingFront);
	}

	public void openStampPopup() {
		Utils.bounce(gameObject, Vector3.one);
		// A downloadable level that isn't downloaded yet doesn't open the stamp popup.
		if (_locationContext.isDownloadedLevel && !_locationContext.isDownloaded) {
			return;
		}
		StampPopup.open(_locationContext);
	}
}
