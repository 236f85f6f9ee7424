using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The row of called balls in the game room. The newest call shows in Balls[0] with its column
/// letter, and the earlier ones move along one slot per call.
/// </summary>
public class BingoBallManager : MonoBehaviour
{
	[SerializeField]
	private List<TMP_Text> _balls = new List<TMP_Text>();

	public List<TMP_Text> Balls { get { return _balls; } }

	private BingoGame _bingoGame;
	private bool _subscribedToEvents;
	private List<int> _recentCalls = new List<int>();

	// Subscribes in Start, once BingoGame's Awake has set its instance.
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
				_bingoGame.NumberCalledEvent += onNumberCalled;
				_bingoGame.ResetEvent += onReset;
			}
		} else {
			if (_bingoGame != null) {
				_bingoGame.NumberCalledEvent -= onNumberCalled;
				_bingoGame.ResetEvent -= onReset;
			}
		}
	}

	void onNumberCalled(int number)
	{
		_recentCalls.Insert(0, number);
		if (_recentCalls.Count > _balls.Count) {
			_recentCalls.RemoveAt(_recentCalls.Count - 1);
		}

		for (int i = 0; i < _balls.Count; i++) {
			_balls[i].gameObject.SetActive(i < _recentCalls.Count);
			if (i < _recentCalls.Count) {
				_balls[i].text = string.Format("{0}\n{1}", letterFor(_recentCalls[i]), _recentCalls[i]);
			}
		}

		if (_balls.Count > 0) {
			LeanTween.ScaleFrom(_balls[0].gameObject, Vector3.zero, .5f, 0f).setEase(LeanTweenType.easeOutBack);
		}
	}

	void onReset()
	{
		_recentCalls.Clear();
		for (int i = 0; i < _balls.Count; i++) {
			_balls[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Columns of 15: 1-15 B, 16-30 I, 31-45 N, 46-60 G, 61-75 O.
	/// </summary>
	static string letterFor(int number)
	{
		return "BINGO".Substring(Mathf.Clamp((number - 1) / 15, 0, 4), 1);
	}
}
