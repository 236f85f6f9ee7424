using TMPro;
using UnityEngine;

/// <summary>
/// Shows the bingos left in the round and, once they run out, the end-of-round countdown: the
/// extra time to daub anything missed.
/// </summary>
public class BingosLeftBoard : MonoBehaviour
{
	[SerializeField]
	private TMP_Text _bingosLeftText;
	[SerializeField]
	private TMP_Text _countdownText;

	private BingoGame _bingoGame;
	private bool _subscribedToEvents;

	void Start()
	{
		_bingoGame = BingoGame.instance;
		subscribeToEvents(true);
		onReset();
	}

	void OnDestroy()
	{
		subscribeToEvents(false);
	}

	void subscribeToEvents(bool subscribe)
	{
		if (_subscribedToEvents == subscribe) { return; }

		_subscribedToEvents = subscribe;

		if (subscribe) {
			if (_bingoGame != null) {
				_bingoGame.InitEvent += bindUI;
				_bingoGame.BingoIncrementedEvent += onBingoIncremented;
				_bingoGame.RoundEndCountdownTickEvent += onRoundEndCountdownTick;
				_bingoGame.ResetEvent += onReset;
			}
		} else {
			if (_bingoGame != null) {
				_bingoGame.InitEvent -= bindUI;
				_bingoGame.BingoIncrementedEvent -= onBingoIncremented;
				_bingoGame.RoundEndCountdownTickEvent -= onRoundEndCountdownTick;
				_bingoGame.ResetEvent -= onReset;
			}
		}
	}

	void onBingoIncremented(bool localUserBingo, int place, int boardIndex)
	{
		bindUI();
		LeanTween.ScaleFrom(_bingosLeftText.gameObject, Vector3.one * 1.5f, .5f, 0f).setEase(LeanTweenType.easeOutElastic);
	}

	void onRoundEndCountdownTick(int tick)
	{
		_countdownText.gameObject.SetActive(true);
		_countdownText.text = tick.ToString();
	}

	void onReset()
	{
		_countdownText.gameObject.SetActive(false);
		bindUI();
	}

	/// <summary>
	/// The count goes below zero when the player keeps scoring in sudden death, so it shows no
	/// less than 0.
	/// </summary>
	void bindUI()
	{
		_bingosLeftText.text = Mathf.Max(0, _bingoGame.bingosRemaining).ToString();
	}
}
