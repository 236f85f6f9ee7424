/*
 * Reveals a text label for each called bingo number with an elastic scale-in and hides all labels
 * when the game resets, listening to the game's events from Awake until OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class BingoCallBoard : MonoBehaviour {

	[SerializeField]
	BingoGame _bingoGame;
	bool _subscribedToEvents;
	[SerializeField]
	List<TMP_Text> _numbers = new List<TMP_Text>();

	// Use this for initialization
	void Awake () {
		subscribeToEvents(true);
	}

	void OnDestroy() {
		subscribeToEvents(false);
	}

	void subscribeToEvents(bool subscribe) {
		// The flag makes repeated calls do nothing, so this method never adds or removes the
		// handlers twice.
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

	void onNumberCalled(int number) {
		// Numbers start at 1, so number 7 maps to list index 6.
		LeanTween.ScaleFrom(_numbers [number - 1].gameObject, Vector3.one * 2f, .75f, 0f).setEase(LeanTweenType.easeOutElastic);
		_numbers [number - 1].gameObject.SetActive (true);
	}

	void onReset() {
		for (int i = 0; i < _numbers.Count; i++) {
			_numbers [i].gameObject.SetActive (false);
		}
	}
}
