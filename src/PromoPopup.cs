/*
 * Popup that shows a promo image from the cache, with a loading indicator until the image arrives.
 * On close, after the hide animation, it removes the "Promo" texture from the cache and then runs
 * the optional callback given to open.
 */
using UnityEngine;
using UnityEngine.UI;

public class PromoPopup : com.absolute.system.Popup {
	[SerializeField]
	Image _promoImage;
	[SerializeField]
	GameObject _loadingIndicator;

	System.Action _onClose;

	public override void close() {
		show(false, onComplete: () => {
			CacheManager.instance.removeTexture("Promo");
			_onClose?.Invoke();
			base.close();
		});
	}

	public static void open(System.Action onClose = null) {
		com.absolute.system.PopupManager.instance.openPopup<PromoPopup>(com.absolute.system.PopupManager.PopupId.PROMO, (popup) => {
			popup._onClose = onClose;
			popup.init();
			popup.show(true);
		});
	}

	void init() {
		_loadingIndicator.SetActive(true);
		_promoImage.gameObject.SetActive(false);
		// The image stays hidden and the indicator visible until this callback runs.
		CacheManager.instance.getPromoTexture(promoTex => {
			_promoImage.sprite = Utils.spriteFromTexture(promoTex);
			_promoImage.gameObject.SetActive(true);
			_loadingIndicator.SetActive(false);
		});
	}

	public void onPromoClick() {
		Utils.bounce(_promoImage.gameObject, Vector3.one);
	}
}
