/*
 * Drives one row of the achievements popup for a weekly achievement context. init stores the popup
 * and context, picks the pattern or trophy icon, fills the row with bindUI and scales it in.
 * bindUI writes the description and progress, shows the progress or complete panel, and runs a
 * looping pulse on a claimable reward tracked by _rewardTweenID. When the backing image is culled
 * or unculled, the content container is hidden or shown. A click claims through animateComplete or
 * runs the context's go action.
 */
using com.absolute.system;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyAchievementDisplayItem : MonoBehaviour
{
    [SerializeField] private AchievementsPopup _achievementsPopup = null;

    [SerializeField] private GameObject _progressPanel = null;
    [SerializeField] private GameObject _completePanel = null;
    [SerializeField] private GameObject _rewardPanel = null;
    [SerializeField] private GameObject _contentContainer = null;
    [SerializeField] private GameObject _trophyIcon = null;
    [SerializeField] private GameObject _patternIcon = null;

    [SerializeField] private Animator _animator = null;
    [SerializeField] private Animator _patternAnim = null;

    [SerializeField] private Image _progressBarImage = null;
    [SerializeField] private Image _rewardTypeImage = null;
    [SerializeField] private Image _backingImage = null;

    [SerializeField] private TMPro.TMP_Text _descriptionText = null;
    [SerializeField] private TMPro.TMP_Text _rewardTitleText = null;
    [SerializeField] private TMPro.TMP_Text _rewardAmountText = null;

    [SerializeField] private Transform _plosionAnchor = null;

    /// <summary>
    /// The burst spawned by the latest claim; a new claim destroys the previous one first.
    /// </summary>
    private GameObject plosion;

    private WeeklyAchievementContext _context = null;
    [SerializeField] private int _index = 0;

    private bool _animating = false;


    /// <summary>
    /// Id of the looping reward pulse; it is checked so only one loop runs and it can be stopped.
    /// </summary>
    private int _rewardTweenID;

    private void Awake()
    {
        _backingImage.onCullStateChanged.AddListener(onCullStateChanged);
    }

    private void OnDestroy()
    {
        _backingImage.onCullStateChanged.RemoveListener(onCullStateChanged);
    }

    private void onCullStateChanged(bool culled)
    {
        if (_achievementsPopup.gameObject.activeSelf)
        {
            _achievementsPopup.StartCoroutine(showContent(!culled));
        }
    }

    public IEnumerator showContent(bool show)
    {
        // Waits to end of frame, so the container is toggled after the cull callback has returned.
        yield return new WaitForEndOfFrame();
        _contentContainer.SetActive(show);
        if (show)
        {
            bindUI();
        }
    }


    public void init(AchievementsPopup achievementPopup, WeeklyAchievementContext context)
    {
        _achievementsPopup = achievementPopup;
        _context = context;
        _animating = false;

        if (_context.objectiveType == WeeklyAchievementContext.ObjectiveType.PATTERN)
        {
            _patternIcon.SetActive(true);
            _trophyIcon.SetActive(false);
        }
        else
        {
            _patternIcon.SetActive(false);
            _trophyIcon.SetActive(true);
        }

        bindUI();

        LeanTween.ScaleTo(gameObject, Vector3.one, 0.75f, 0f).setEase(LeanTweenType.easeOutElastic);
    }

    public void bindUI()
    {
        // Replaces {x} with the progress, e.g. "(3/10)", in yellow at size 45.
        _descriptionText.text = _context.description.Replace("{x}", string.Format("<color=yellow><size=45>({0}/{1})</size></color>", _context.currentProgress, _context.progressToComplete));

        if (_context.complete == true)
        {
            _progressPanel.SetActive(false);
            _completePanel.SetActive(true);
            if (LeanTween.isTweening(_rewardTweenID))
            {
                LeanTween.Stop(_rewardTweenID);
                _rewardPanel.transform.localScale = Vector3.one;
            }
        }
        else
        {
            _progressPanel.SetActive(true);
            _completePanel.SetActive(false);
            // The sprite is picked by the enum's integer value, so weeklyRewardTypeSprites must
            // follow RewardType's order.
            _rewardTypeImage.sprite = _achievementsPopup.weeklyRewardTypeSprites[(int)_context.rewardType];
            _rewardAmountText.text = string.Format("+{0}", _context.rewardAmount.ToString("n0"));
            setProgressBar(_context.progressPercentage, true);

            if (_context.canClaimReward == true)
            {
                _rewardTitleText.text = "<color=yellow>CLAIM!</color>";

                if (LeanTween.isTweening(_rewardTweenID) == false)
                {
                    _rewardPanel.transform.localScale = Vector3.one;
                    // Ping-pongs the reward panel between scale 1 and 1.1, 1 s each way.
                    _rewardTweenID = LeanTween.ScaleTo(_rewardPanel, new Vector3(1.1f, 1.1f, 1.1f), 1f, 0f).setLoopPingPong().setEase(LeanTweenType.easeInOutSine).uniqueId;
                }
            }
            else
            {
                _rewardTitleText.text = "Go!";
                if (LeanTween.isTweening(_rewardTweenID))
                {
                    LeanTween.Stop(_rewardTweenID);
                    _rewardPanel.transform.localScale = Vector3.one;
                }
            }
        }

        if (_context.objectiveType == WeeklyAchievementContext.ObjectiveType.PATTERN && _patternAnim != null)
        {
            _patternAnim.Play(_context.iconType.ToString());
        }
    }

    private void setProgressBar(float percent, bool instant = false)
    {
        if (_progressBarImage == null)
        {
            return;
        }

        if (instant == true)
        {
            // Values outside 0–1 are clamped.
            _progressBarImage.fillAmount = Mathf.Clamp01(percent);
        }
        else
        {
            LeanTween.ValueTo(this.gameObject, _progressBarImage.fillAmount, Mathf.Clamp01(percent), 0.5f, 0f)
                .setOnUpdate((float value) =>
                {
                    _progressBarImage.fillAmount = value;
                });
        }
    }

    public void onRewardClick()
    {
        // Clicks are ignored while this row, the popup or its awardometer is animating.
        if (_animating)
        {
            return;
        }

        if (_achievementsPopup.animating)
        {
            return;
        }

        if (_achievementsPopup.awardometer.animating)
        {
            return;
        }

        if (_context.canClaimReward)
        {
            SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
            animateComplete();
        }
        else
        {
            // Not yet claimable, so the popup handles the context's go action instead.
            _achievementsPopup.handleGoAction(_context.goAction);
        }
    }

    /// <summary>
    /// The reward is claimed on the context at once; the rest runs on a timeline from delay. At
    /// delay the burst spawns, the sound plays and the reward panel shrinks over 0.5 s before
    /// particles emit. At delay+1 the row shrinks over 0.5 s and is rebound. At delay+1.5 it grows
    /// back over 1 s and the manager is told. At delay+2 _animating clears and onComplete runs,
    /// while the grow tween still runs until delay+2.5.
    /// </summary>
    public void animateComplete(float delay = 0f, System.Action onComplete = null)
    {
        _animating = true;

        _context.claimReward();

        Utils.leanSetTimeout(delay, () =>
        {
            if(plosion != null)
            {
                Destroy(plosion);
            }

            // Each of the four reward types loads its own prefab from Resources as a child of this
            // row.
            switch (_context.rewardType)
            {
                case WeeklyAchievementContext.RewardType.COINS:
                plosion = Instantiate(Resources.Load("Plosions/Coinplosion"), gameObject.transform) as GameObject;
                break;
                case WeeklyAchievementContext.RewardType.TICKETS:
                plosion = Instantiate(Resources.Load("Plosions/Ticketplosion"), gameObject.transform) as GameObject;
                break;
                case WeeklyAchievementContext.RewardType.POWERUPS:
                plosion = Instantiate(Resources.Load("Plosions/Powerplosion"), gameObject.transform) as GameObject;
                break;
                case WeeklyAchievementContext.RewardType.KEYS:
                plosion = Instantiate(Resources.Load("Plosions/Keyplosion"), gameObject.transform) as GameObject;
                break;
            }

            // Moves the burst to the anchor's world position.
            plosion.transform.position = _plosionAnchor.position;


            Utils.leanSetTimeout(1.5f, () =>
            {
                AchievementManager.instance.claimCompleteWeeklyAchievement(_context);
                AchievementManager.instance.tryCompleteAchievement("weekly_achievement");

                // Remove this completed weekly achievement to prevent is being counted towards end round
                // bonuses etc.
                if(_achievementsPopup.roundEarnings != null && _achievementsPopup.roundEarnings.completedWeeklyAchievements.Contains(_context.trait) == true)
                {
                    _achievementsPopup.roundEarnings.completedWeeklyAchievements.Remove(_context.trait);
                    // Saves the changed round earnings as JSON under "gameInProgress".
                    PlayerPrefs.SetString("gameInProgress", JsonUtility.ToJson(_achievementsPopup.roundEarnings));
                }

            });

            if(plosion != null)
            {
                if (LeanTween.isTweening(_rewardTweenID))
                {
                    LeanTween.Stop(_rewardTweenID);
                }

                LeanTween.ScaleTo(_rewardPanel, Vector3.zero, 0.5f, 0f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
                {
                    plosion.gameObject.SetActive(true);
                    // One particle per 500 coins or per 10 of any other reward, clamped to 10–80.
                    // For example, 20000 coins gives 40 particles; 50 tickets gives 5, raised to
                    // 10.
                    int moneyPerParticle = _context.rewardType == WeeklyAchievementContext.RewardType.COINS ? 500 : 10;
                    plosion.GetComponent<ParticleSystem>().Emit(Mathf.Clamp(_context.rewardAmount / moneyPerParticle, 10, 80));
                });
            }
            // bindUI runs while the row is at zero scale, so the completed layout is in place when
            // the row grows back at delay+1.5.
            LeanTween.ScaleTo(gameObject, Vector3.zero, 0.5f, 1f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
            {
                bindUI();
            });

            LeanTween.ScaleTo(gameObject, Vector3.one, 1f, 1.5f).setEase(LeanTweenType.easeOutElastic);

            SoundManager.instance.playSound(SoundManager.Sound.AWARD);
        });

        Utils.leanSetTimeout(delay + 2f, () =>
        {
            _animating = false;
            onComplete?.Invoke();
        });

    }
}
