/*
 * Shows the user's level number, an experience text and a fill bar for the experience percentage.
 * Start subscribes to UserInfo update and level-up events, both of which tween the bar. Start and
 * OnEnable snap the bar instead. A click bounces the display and fades the experience text in for
 * a few seconds.
 */
using com.absolute.data;
using UnityEngine;
using UnityEngine.UI;

public class LevelDisplay : MonoBehaviour
{
    /// <summary>
    /// The bar never shows less than a quarter: fill = 0.25 + 0.75 × experience, so 0.5 gives 0.625
    /// and 1 gives 1.
    /// </summary>
    private const float START_FILL_AMOUNT = 0.25f;

    [SerializeField] private TMPro.TMP_Text levelText = null;
    [SerializeField] private TMPro.TMP_Text xpText = null;
    [SerializeField] private Image fillImage = null;

    private bool _subscribedToEvents = false;

    /// <summary>
    /// The -1 sentinel differs from any percentage of 0 or more, so the first setLevel always sets
    /// the fill.
    /// </summary>
    private float _lastXpPercent = -1;

    void Start()
    {
        subscribeToEvents(true);
        setLevel(UserInfo.instance.Level, UserInfo.instance.experiencePercentage, true);
    }

    /// <summary>
    /// On the first enable this runs before Start. Start's call then only refreshes the texts,
    /// because the percentage is unchanged.
    /// </summary>
    private void OnEnable()
    {
        setLevel(UserInfo.instance.Level, UserInfo.instance.experiencePercentage, true);
    }

    void OnDestroy()
    {
        subscribeToEvents(false);
    }

    void subscribeToEvents(bool subscribe)
    {
        if (_subscribedToEvents == subscribe)
        {
            return;
        }
        _subscribedToEvents = subscribe;

        if (subscribe)
        {
            if (UserInfo.instance != null)
            {
                UserInfo.instance.UserInfoUpdatedEvent += onUserInfoUpdated;
                UserInfo.instance.LevelUpEvent += onLevelUp;
            }
        }
        else
        {
            if (UserInfo.instance != null)
            {
                UserInfo.instance.UserInfoUpdatedEvent -= onUserInfoUpdated;
                UserInfo.instance.LevelUpEvent -= onLevelUp;
            }
        }
    }

    private void onLevelUp(int newLevel)
    {
        setLevel(newLevel, UserInfo.instance.experiencePercentage);
    }

    private void onUserInfoUpdated(UserInfo.UserInfoData data)
    {
        switch (data)
        {
            case UserInfo.UserInfoData.ALL:
            case UserInfo.UserInfoData.LEVEL:
            case UserInfo.UserInfoData.EXPERIENCE:
                {
                    setLevel(UserInfo.instance.Level, UserInfo.instance.experiencePercentage);
                    break;
                }
        }
    }

    /// <summary>
    /// Both texts update on every call, and the experience text reads UserInfo directly rather than
    /// the arguments. The fill only changes when the percentage differs from the last one.
    /// </summary>
    private void setLevel(int level, float experience, bool instant = false)
    {
        if (levelText != null)
        {
            levelText.text = level.ToString("n0");
        }

        if(xpText != null)
        {
            xpText.text = UserInfo.instance.Experience.ToString("n0") + "/" + UserInfo.instance.requiredXp.ToString("n0");
        }

        if (_lastXpPercent == experience)
        {
            return;
        }
        _lastXpPercent = experience;
        _lastXpPercent = Mathf.Max(_lastXpPercent, 0);

        var newAmount = START_FILL_AMOUNT + (1f - START_FILL_AMOUNT) * experience;

        if (instant)
        {
            fillImage.fillAmount = newAmount;
        }
        else
        {
            // Tweens from the fill shown right now to the new value over 0.5 s.
            LeanTween.ValueTo(this.gameObject, fillImage.fillAmount, newAmount, 0.5f, 0f)
            .setOnUpdate((float value) =>
            {
                fillImage.fillAmount = value;
            });
        }
    }

    public void onClick()
    {
        LeanTween.StopByName("lvldisplaybounce");
        transform.localScale = Vector3.one;
        LeanTween.ScaleFrom(gameObject, new Vector3(0.85f, 0.85f, 0.85f), 0.5f, 0f).setEase(LeanTweenType.easeOutElastic).setName("lvldisplaybounce");

        showXpText();
      
    }

    /// <summary>
    /// Sets the text to transparent at once, fades it in over 0.5 s, and fades it out 3 s later.
    /// The timeout is named "xptext", so another click stops the pending fade-out and restarts the
    /// 3 s. The text object stays active at alpha 0.
    /// </summary>
    private void showXpText()
    {
        LeanTween.StopByName("xptext");
        xpText.gameObject.SetActive(true);
        xpText.CrossFadeColor(new Color32(255, 255, 255, 0), 0f, false, true);
        xpText.CrossFadeColor(new Color32(255, 255, 255, 255), 0.5f, false, true);

        Utils.leanSetTimeout(3f, () =>
         {
             xpText.CrossFadeColor(new Color32(255, 255, 255, 0), 0.5f, false, true);
         }, gameObject).setName("xptext");
    }

}
