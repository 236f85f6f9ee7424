/*
 * Shows a celebration panel for stamps that added pieces completed. init reads the popup's stamp
 * displays and shows the matching item for each stamp that gained pieces. It sizes the grid by how
 * many did, then opens. close animates out and then runs the callback passed to init.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StampsCompletePanel : MonoBehaviour {
	[SerializeField]
	private StampPopup _stampPopup;

	[SerializeField]
	private CanvasGroup _canvasGroup;
	[SerializeField]
	private GameObject _mainContainer;

	[SerializeField]
	private GridLayoutGroup _stampGrid;
	[SerializeField]
	private List<StampCompleteItem> _stampItems = new List<StampCompleteItem>();

	private System.Action _onClose;

	private bool _open;
	public bool isOpen { get { return _open; } }

	/// <summary>
	/// _stampItems is indexed like the popup's stamps, so it needs at least as many entries. One to
	/// three wins get 300-unit cells with wider spacing; zero or four and more get 215-unit cells.
	/// </summary>
	public void init(System.Action onClose = null) {
		_onClose = onClose;
		int stampWins = 0;
		
		for(int i = 0; i < _stampPopup.stamps.Count; i++) {
			StampDisplayItem item = _stampPopup.stamps[i];
			if(item.totalPiecesGained > 0) {
				stampWins++;
				_stampItems[i].gameObject.SetActive(true);
				_stampItems[i].init(item.stampContext.rewardAvatarIndex, item.totalPiecesGained, item.image.sprite, item.image.material);
			} else {
				_stampItems[i].gameObject.SetActive(false);
			}
		}
		switch(stampWins) {
		case 1:
		case 2:
		case 3:
			_stampGrid.cellSize = new Vector2(300, 300);
			_stampGrid.spacing = new Vector2(105f, _stampGrid.spacing.y);
			break;
		default:
			_stampGrid.cellSize = new Vector2(215, 215);
			_stampGrid.spacing = new Vector2(51.4f, _stampGrid.spacing.y);
			break;
		}
		open();
	}

	public void open() {
		gameObject.SetActive(true);
		_open = true;
		LeanTween.alphaCanvas(_canvasGroup, 1f, 0.5f);
		// Starts at 2x scale and settles to 1x with an elastic ease while fading in.
		_mainContainer.transform.localScale = new Vector3(2f, 2f, 2f);
		SoundManager.instance.playSound(SoundManager.Sound.SUCCESS_2);
		LeanTween.ScaleTo(_mainContainer, Vector3.one, 0.75f).setEase(LeanTweenType.easeOutElastic);
	}

	public void close() {
		SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
		LeanTween.alphaCanvas(_canvasGroup, 0f, 0.5f).setDelay(0.25f);
		// _open and the callback change only after the scale-out finishes.
		LeanTween.ScaleTo(_mainContainer, Vector3.zero, 0.75f).setEase(LeanTweenType.easeInBack).setOnComplete(() => {
			gameObject.SetActive(false);
			_open = false;
			if(_onClose != null) {
				_onClose();
			}
		});
	}
}
