/*
 * Shows a location's stamp progress as a fill bar, an "n / 8" count and a series number, and opens
 * the stamp popup when clicked. init binds the location and its stored progress, subscribes to
 * user-data updates and draws the display. Later ALL or COLLECTIONS updates redraw it.
 */
using com.absolute.data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StampProgressDisplay : MonoBehaviour {
	[SerializeField]
	private TMP_Text _completionIndexText;
	[SerializeField]
	private TMP_Text progressText;
	[SerializeField]
	private Image fillImage;

	private LocationContext _locationContext;
	private StampProgressContext _stampProgressContext;
	private bool _shortText;

	/// <summary>
	/// Copies the material so the colours set in bindUI don't change other images that share it;
	/// OnDestroy destroys the copy.
	/// </summary>
	private void Awake() {
		fillImage.material = new Material(fillImage.material);
	}

	void OnDestroy() {
		subscribeToEvents(false);
		Destroy(fillImage.material);
	}

	private bool _subscribedToEvents;
	/// <summary>
	/// The flag makes repeated init calls subscribe only once and lets OnDestroy unsubscribe only
	/// when a subscription exists.
	/// </summary>
	private void subscribeToEvents(bool subscribe) {
		if(_subscribedToEvents == subscribe) {
			return;
		}
		_subscribedToEvents = subscribe;

		if(subscribe) {
			if(UserInfo.instance != null) {
				UserInfo.instance.UserInfoUpdatedEvent += onUserInfoUpdated;
			}
		} else {
			if(UserInfo.instance != null) {
				UserInfo.instance.UserInfoUpdatedEvent -= onUserInfoUpdated;
			}
		}
	}

	private void onUserInfoUpdated(UserInfo.UserInfoData data) {
		switch(data) {
		case UserInfo.UserInfoData.ALL:
		case UserInfo.UserInfoData.COLLECTIONS:
			bindUI();
			break;
		}
	}

	public void init(LocationContext context, bool shortText = false) {
		_locationContext = context;
		_shortText = shortText;
		_stampProgressContext = UserInfo.instance.Stamps.getOrCreateContextByLocationIndex((int)context.location - 1);
		subscribeToEvents(true);
		bindUI();
	}

	public void onClick() {
		if(_shortText) {
			Utils.bounce(gameObject, Vector3.one, false);
		}
		SoundManager.instance.playSound(SoundManager.Sound.CLICK2);
		// Does nothing for a downloadable level that isn't downloaded yet.
		if(_locationContext.isDownloadedLevel && !_locationContext.isDownloaded) {
			return;
		}
		StampPopup.open(_locationContext);
	}

	private void bindUI() {
		if(_locationContext == null) {
			return;
		}

		fillImage.material.SetColor("_Color2", _locationContext.frameColor);
		fillImage.material.SetColor("_Color", _locationContext.frameBottomColor);
		
		int count = _stampProgressContext.collectionCount;
		// Progress is out of 8 pieces; for example, 3 gives a fill of 0.375. The series shown is
		// turnInCount + 1, so 0 turn-ins reads as series 1.
		float progress = count / 8f;

		_completionIndexText.text = string.Format("Series\n<size=+21>{0}</size>", _stampProgressContext.turnInCount + 1);
		if(_shortText) {
			progressText.text = string.Format("<color=#FFD900>{0}</color> / 8", count);
		} else {
			progressText.text = string.Format("<color=#FFD900>{0}</color> / 8 COMPLETE", count);
		}

		fillImage.fillAmount = progress;
	}
}
