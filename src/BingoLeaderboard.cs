using System.Collections.Generic;
using TMPro;
using UnityEngine;
using com.absolute.data;

/// <summary>
/// The round's bingo list on the right panel: who took each bingo place, the first three places
/// marked out. Rival bingos are given to players of the daily leaderboard group and counted there.
/// </summary>
public class BingoLeaderboard : MonoBehaviour
{
	[SerializeField]
	private List<UserDisplay> _displayItems = new List<UserDisplay>();
	// One place label per display item.
	[SerializeField]
	private List<TMP_Text> _placeTexts = new List<TMP_Text>();
	[SerializeField]
	private Color _topPlaceColor = Color.yellow;
	[SerializeField]
	private Color _placeColor = Color.white;

	public List<UserDisplay> DisplayItems { get { return _displayItems; } }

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
				_bingoGame.BingoIncrementedEvent += onBingoIncremented;
				_bingoGame.ResetEvent += onReset;
			}
		} else {
			if (_bingoGame != null) {
				_bingoGame.BingoIncrementedEvent -= onBingoIncremented;
				_bingoGame.ResetEvent -= onReset;
			}
		}
	}

	/// <summary>
	/// place is 0-based. Places past the end of the list are counted but not shown.
	/// </summary>
	void onBingoIncremented(bool localUserBingo, int place, int boardIndex)
	{
		BingoPlayer rival = null;
		if (!localUserBingo) {
			rival = pickRival();
		}

		if (place < 0 || place >= _displayItems.Count) {
			return;
		}

		UserDisplay item = _displayItems[place];
		item.gameObject.SetActive(true);
		if (localUserBingo) {
			item.init(UserInfo.instance);
		} else {
			item.init(rival);
		}

		if (place < _placeTexts.Count) {
			_placeTexts[place].text = ordinal(place + 1);
			_placeTexts[place].color = place < 3 ? _topPlaceColor : _placeColor;
		}

		LeanTween.ScaleFrom(item.gameObject, Vector3.zero, .35f, 0f).setEase(LeanTweenType.easeOutBack);
	}

	/// <summary>
	/// A random rival of the daily group, whose bingo is also booked on the leaderboard. Without a
	/// group yet, any rival from the pool.
	/// </summary>
	BingoPlayer pickRival()
	{
		LeaderboardManager leaderboard = LeaderboardManager.instance;
		List<LeaderboardPlayerContext> rivals = new List<LeaderboardPlayerContext>();
		if (leaderboard != null && leaderboard.context != null && leaderboard.context.players != null) {
			rivals = leaderboard.context.players.FindAll(player => !player.isUser);
		}

		if (rivals.Count == 0) {
			return BingoPlayer.randomUser;
		}

		LeaderboardPlayerContext rival = rivals[UnityEngine.Random.Range(0, rivals.Count)];
		leaderboard.handleLocalGameBingo(rival.id);
		return BingoPlayer.getUser(rival.id);
	}

	void onReset()
	{
		for (int i = 0; i < _displayItems.Count; i++) {
			_displayItems[i].gameObject.SetActive(false);
		}
	}

	static string ordinal(int place)
	{
		if (place % 100 >= 11 && place % 100 <= 13) {
			return place + "th";
		}
		switch (place % 10) {
			case 1: return place + "st";
			case 2: return place + "nd";
			case 3: return place + "rd";
			default: return place + "th";
		}
	}
}
