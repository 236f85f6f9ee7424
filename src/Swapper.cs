/*
 * Shows one item of a list at a time and moves between items in a loop. An optional parallel list
 * of pagination markers is toggled to match. swap slides and fades to a neighbour and saves the
 * index under the key named by _saveLastPageAs. setPage jumps without sliding, and Start uses it
 * to restore that saved index. _animating blocks new moves until the incoming item's fade ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class Swapper : MonoBehaviour
{
	private enum SavePage
	{
		NONE,
		DAUB_SELECT
	}

	[SerializeField] private List<GameObject> _items = new List<GameObject>();
	[SerializeField] private List<GameObject> _paginationItems = new List<GameObject>();
	[SerializeField] private SavePage _saveLastPageAs;
	private int _currentIndex;
	private bool _animating = false;

	private void Start()
	{
		restoreLastPage();
	}

	/// <summary>
	/// Wraps at both ends: with 3 items, swap(1) from index 2 goes to 0, and swap(-1) from 0 goes
	/// to 2. The old item slides 200 units against the direction. The new one is placed at x 0 and
	/// animated in from 200 units on the direction's side.
	/// </summary>
	public void swap(int direction)
	{
		if (_animating)
		{
			return;
		}

		SoundManager.instance.playSound(SoundManager.Sound.WOOSH);
		_animating = true;
		var prev = _currentIndex;
		var next = -1;

		if (prev == _items.Count - 1 && direction == 1)
		{
			next = 0;
		}
		else if (prev == 0 && direction == -1)
		{
			next = _items.Count - 1;
		}
		else
		{
			next = prev + direction;
		}

		var outPos = _items[prev].transform.localPosition + new Vector3(200 * -direction, 0, 0);
		var inPos = new Vector3(200 * direction, _items[next].transform.localPosition.y, 0);

		LeanTween.MoveToLocal(_items[prev], outPos, 0.25f, 0f).setEase(LeanTweenType.linear);
		_items[prev].GetComponent<CanvasGroup>().fadeTo(0, 0.1f, () => _items[prev].SetActive(false));

		_items[next].transform.localPosition = new Vector3(0, _items[next].transform.localPosition.y, 0);
		_items[next].SetActive(true);
		LeanTween.MoveFromLocal(_items[next], inPos, 0.25f, 0f).setEase(LeanTweenType.easeOutExpo);
		_items[next].GetComponent<CanvasGroup>().fadeTo(1, 0.25f, () => _animating = false);

		if (_paginationItems.Count > 0)
		{
			_paginationItems[_currentIndex].SetActive(false);
			_paginationItems[next].SetActive(true);
		}

		_currentIndex = next;
		saveCurrentPage(_currentIndex);
	}

	/// <summary>
	/// Uses near-instant 0.01 s fades. Unlike swap, it plays no sound and does not save the index.
	/// </summary>
	public void setPage(int index)
	{
		if (_animating)
		{
			return;
		}

		if (index == _currentIndex)
		{
			return;
		}

		_animating = true;

		var prevIndex = _currentIndex;
		_items[prevIndex].GetComponent<CanvasGroup>().fadeTo(0, 0.01f, () => _items[prevIndex].SetActive(false));

		_items[index].SetActive(true);
		_items[index].GetComponent<CanvasGroup>().fadeTo(1, 0.01f, () => _animating = false);

		if (_paginationItems.Count > 0)
		{
			_paginationItems[prevIndex].SetActive(false);
			_paginationItems[index].SetActive(true);
		}

		_currentIndex = index;
	}

	private void saveCurrentPage(int index)
	{
		if (_saveLastPageAs != SavePage.NONE)
		{
			PlayerPrefs.SetInt(_saveLastPageAs.ToString(), index);
		}
	}

	private void restoreLastPage()
	{
		if (_saveLastPageAs != SavePage.NONE && PlayerPrefs.HasKey(_saveLastPageAs.ToString()))
		{
			setPage(PlayerPrefs.GetInt(_saveLastPageAs.ToString()));
		}
	}
}
