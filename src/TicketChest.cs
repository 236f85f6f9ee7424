/*
 * Fades in a share of its ticket objects equal to the user's collect percentage, truncated: 10
 * tickets at 0.37 show 3. It remembers the last count and skips re-tweening when the count is
 * unchanged. The starting value of -1 forces the first pass to run.
 */
using UnityEngine;
using System.Collections.Generic;
using com.absolute.data;

public class TicketChest : MonoBehaviour {
    [SerializeField]
    private List<GameObject> tickets = new List<GameObject>();

    private int _lastTicketAmount = -1;

    private void Start() {
        bindUI();
    }

    public void bindUI() {
        int amountToShow = (int)(tickets.Count * UserInfo.instance.collectPercentage);

        if (_lastTicketAmount == amountToShow) {
            return;
        }

        _lastTicketAmount = amountToShow;

        for (int i = 0; i < tickets.Count; i++) {
            float alpha = i < amountToShow ? 1f : 0f;
            LeanTween.FadeTo(tickets[i], alpha, 0.25f);
        }
    }
}
