/*
 * Shows a lobby banner that slides in from the left once its texture arrives from the cache.
 * Clicking it either scrolls the lobby to a location and then clicks that location's item, or
 * opens a popup by id. init deactivates the object and requests the texture. Only after a non-null
 * texture arrives does _hasBanner become true, so show does nothing until then.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyBanner : MonoBehaviour {
	private const float SHOWING_X_POS = 26.5f;
	private const float HIDING_X_POS = -600f;

	private LobbyBannerContext _bannerContext;
	[SerializeField]
	private RectTransform _mainRect;
	[SerializeField]
	private Image _bannerImage;
	private bool _hasBanner;

	/// <summary>
	/// The texture callback may run later than init. It activates the banner and slides it in only
	/// if the main lobby is showing at that moment. A null texture leaves the object inactive.
	/// </summary>
	public void init(LobbyBannerContext context) {
		gameObject.SetActive(false);
		show(false, true);
		_bannerContext = context;
		CacheManager.instance.getLobbyBannerTexture(bannerTex => {
			if (bannerTex != null) {
				gameObject.SetActive(true);
				_bannerImage.sprite = Utils.spriteFromTexture(bannerTex);
				_hasBanner = true;
				if (MainLobby.instance.showing) {
					show(true);
				}
			}
		});
	}

	public void show(bool shouldShow, bool instant = false) {
		if (!_hasBanner) {
			return;
		}
		// Showing slides to x 26.5 over 0.5s and hiding slides to -600 over 0.25s. Only the
		// anchored x changes and y is kept.
		float posX = shouldShow ? SHOWING_X_POS : HIDING_X_POS;
		float tweenTime = shouldShow ? 0.5f : 0.25f;
		if (instant) {
			_mainRect.anchoredPosition = new Vector2(posX, _mainRect.anchoredPosition.y);
		}
		else {
			// Stopping tweens named "lbx" first keeps a quick show/hide pair from running two
			// moveX tweens on the same rect at once.
			LeanTween.StopByName("lbx");
			LeanTween.moveX(_mainRect, posX, tweenTime).setEase(LeanTweenType.easeOutQuad).setName("lbx");
		}
	}

	public void onClick() {
		Utils.bounce(_mainRect.gameObject, Vector3.one * Utils.scaleDelta);
		switch (_bannerContext.clickAction) {
			case LobbyBannerContext.ClickAction.GO_TO_LOCATION:
				{
					// locationIndex is cast straight to the Location enum, so it must hold that
					// enum's numeric value.
					LocationContext.Location location = (LocationContext.Location)_bannerContext.locationIndex;
					MainLobby.instance.scrollRectSnap.scrollToLocation(location);
					// wait for the snap to finish before clicking.
					Utils.leanSetTimeout(0.5f, () => {
						// Find returns null when no display item has this location, and then
						// nothing is clicked.
						LocationDisplayItem locDisplayItemToClick = MainLobby.instance.displayItems.Find(item => item.locationContext.location == location);
						if (locDisplayItemToClick != null) {
							locDisplayItemToClick.onClick();
						}
					});
				}
				break;
			case LobbyBannerContext.ClickAction.OPEN_POPUP:
				com.absolute.system.PopupManager.instance.openPopupById(_bannerContext.popupId);
				break;
		}
	}
}
