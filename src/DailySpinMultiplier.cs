/*
 * Shows the daily spin multiplier as a meter. init reads the stored multiplier index, adjusts the
 * index based on the last bonus login, then schedules the fill 0.75 seconds later. The fill
 * reaches currentMultiplier × 0.2. Each 0.2 step it crosses pops the next number and raises
 * MultiplierChangedEvent with the multiplier shown so far. When the fill ends, the spin text
 * springs in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.absolute.data;

public class DailySpinMultiplier : MonoBehaviour
{
    public delegate void OnMultiplierChanged(int multiplier);

	[SerializeField]
	private List<GameObject> _multiplierNumbers = new List<GameObject>();

	[SerializeField]
	private GameObject _cancelButton;

	[SerializeField]
	private GameObject _spinText;

	[SerializeField]
	private GameObject _dailySpinText;

	[SerializeField]
	private GameObject _spinTitle;

    [SerializeField]
    private Image fillImage;

	/// <summary>
	/// Kept between 0 and 4 by checkLogin: it only increments while below 4 and otherwise resets to
	/// 0.
	/// </summary>
	public int currentMultiplierIndex;
	public int currentMultiplier;
	/// <summary>
	/// Counts how many multiplier numbers have popped during the fill; it doubles as the index of
	/// the next number to show.
	/// </summary>
	private int currentMultiplierAnim;

	public event OnMultiplierChanged MultiplierChangedEvent;

	public GameObject cancelButton
	{
		get
		{
			return _cancelButton;
		}
	}

	private void Start()
	{
        fillImage.material.SetFloat("_FillAmount", 0);
	}

	public void init()
	{
		currentMultiplierIndex = UserInfo.instance.Collections.DailySpinMultiplierIndex;
		// The multiplier is the stored index plus one, giving 1 to 5 for indexes 0 to 4.
		currentMultiplier = UserInfo.instance.Collections.DailySpinMultiplierIndex + 1;
		LeanTween.MoveToLocal(gameObject, Vector3.zero, 0.5f, 0f).setEase(LeanTweenType.easeOutQuint);
		LeanTween.ScaleTo(_dailySpinText, Vector3.one, 0.5f, 0f);
		LeanTween.ScaleTo(_spinTitle, Vector3.one, 0.5f, 0f);
		checkLogin();

		bindUI();
	}

	public void hideMeter()
	{
		LeanTween.ScaleTo(gameObject, Vector3.zero, 0.5f, 0f).setEase(LeanTweenType.easeInQuad);
		LeanTween.ScaleTo(_dailySpinText, Vector3.zero, 0.5f, 0f);
		LeanTween.ScaleTo(_spinTitle, Vector3.zero, 0.5f, 0f);
	}

	private void fillMeter()
	{
        SoundManager.instance.playSound(SoundManager.Sound.RISE);
        // With a multiplier of 3, the value runs from 0 to 0.6 over 0.75 seconds. Each 0.2
        // threshold it crosses pops the next number, and at most one pops per update.
        LeanTween.ValueTo(fillImage.gameObject, 0, currentMultiplier * .2f, 0.75f, 0f).setOnUpdate((float val) =>
        {
            fillImage.material.SetFloat("_FillAmount", val);
			if (Mathf.FloorToInt(val / .2f) > currentMultiplierAnim)
            {
                incrementMultiplierAnim();
            }
		}).setEase(LeanTweenType.linear).setOnComplete(() =>
		{
			_spinText.SetActive(true);
			LeanTween.ScaleTo(_spinText, Vector3.one, 2f, 0f).setOnStart(() =>
			{
				SoundManager.instance.playSound(SoundManager.Sound.WOOSH);
			}).setEase(LeanTweenType.easeOutElastic);
		});
    }
    void incrementMultiplierAnim()
    {
        currentMultiplierAnim += 1;
        // The counter is incremented before indexing, so the first pop shows element 0 and reports
        // a multiplier of 1.
        LeanTween.ScaleTo(_multiplierNumbers[currentMultiplierAnim - 1], Vector3.one, 1f, 0f).setEase(LeanTweenType.easeOutElastic);
        if (MultiplierChangedEvent != null)
        {
            MultiplierChangedEvent(currentMultiplierAnim);
        }
    }
	private void checkLogin()
	{
		System.DateTime? lastBonusLogin = UserInfo.instance.Collections.LastBonusLoginDate;
		// With no previous bonus login, the current time is stored and saved, and the cancel
		// button is hidden.
		if (lastBonusLogin == null)
		{
			UserInfo.instance.Collections.LastBonusLoginDate = System.DateTime.Now;
			UserInfo.instance.save(false);
			_cancelButton.SetActive(false);
			return;
		}
		else if (lastBonusLogin.Value.Year == 2018 && lastBonusLogin.Value.Month == 8)
		{
			if (currentMultiplierIndex < 4)
			{
				currentMultiplierIndex++;
			}
		}
		else if (lastBonusLogin.Value.AddDays(1).Date == DateTime.Now.Date)
		{
			if (currentMultiplierIndex < 4)
			{
				currentMultiplierIndex++;
			}
		}
		else
		{
			currentMultiplierIndex = 0;
			currentMultiplier = 1;
		}
	}

	private void bindUI()
	{
        // first flip off fill
        fillImage.material.SetFloat("_FillAmount", 0f);

		// The fill is delayed 0.75 seconds, and the timeout is tied to the fill image's object.
		Utils.leanSetTimeout(0.75f, () =>
		{
			fillMeter();
        }, fillImage.gameObject);
	}
}
