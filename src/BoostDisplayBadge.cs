/*
 * Shows the badge only while one boost type is active. It follows the boost activation and expiry
 * events and checks again when the game enters IN_GAME. Start sets the first visibility and
 * subscribes, and OnDestroy unsubscribes. Every visibility change rebuilds the grid layout.
 */
using UnityEngine;
using UnityEngine.UI;
using com.absolute.system;

public class BoostDisplayBadge : MonoBehaviour {
	[SerializeField] private BoostManager.BoostType _boostType;
	[SerializeField] private GridLayoutGroup _grid;

	private bool _subscribedToEvents;

	void Start () {
		// If the boost is inactive this hides the object, but Start still goes on to subscribe, so
		// later events can show it again.
		gameObject.SetActive(BoostManager.instance.activeByType(_boostType));
		resetGrid();

		subscribeToEvents(true);
	}

	void OnDestroy() {
		subscribeToEvents(false);
	}

	private void resetGrid() {
		// Disabling and re-enabling the GridLayoutGroup forces its children to be laid out again.
		_grid.enabled = false;
		_grid.enabled = true;
	}

	private void subscribeToEvents(bool subscribe)
	{
		// The flag turns repeated subscribe or unsubscribe calls into no-ops, so this method never
		// adds a handler twice.
		if (_subscribedToEvents == subscribe)
		{
			return;
		}

		_subscribedToEvents = subscribe;

		if (subscribe)
		{
			// A null singleton is skipped, but the flag is already set, so a later subscribe call
			// will not retry.
			if (BoostManager.instance != null) {
				BoostManager.instance.BoostActivatedEvent += onBoostActivated;

				BoostManager.instance.BoostExpiredEvent += onBoostExpired;
			}

			if (MainGame.instance != null) {
				MainGame.instance.StateChangedEvent += onGameStateChanged;
			}
		}
		else
		{
			if (BoostManager.instance != null) {
				BoostManager.instance.BoostActivatedEvent -= onBoostActivated;

				BoostManager.instance.BoostExpiredEvent -= onBoostExpired;
			}

			if (MainGame.instance != null) {
				MainGame.instance.StateChangedEvent -= onGameStateChanged;
			}
		}
	}

	private void onGameStateChanged(MainGame.GameState oldState, MainGame.GameState newState) {
		if (newState == MainGame.GameState.IN_GAME) {
			gameObject.SetActive(BoostManager.instance.activeByType(_boostType));
		}
	}
		
	private void onBoostActivated(BoostManager.BoostType type) {
		if (type == _boostType) {
			gameObject.SetActive(true);
			resetGrid();
		}
	}
		
	private void onBoostExpired(BoostManager.BoostType type) {
		if (type == _boostType) {
			gameObject.SetActive(false);
			resetGrid();
		}
	}
}
