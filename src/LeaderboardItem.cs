/*
 * One leaderboard row: it shows a player's avatar, points and place, then can animate from the
 * shown score and rank to the new ones. init fills the row from a LeaderboardPlayerContext. A
 * crown (places 1 to 3) or a place number appears only when displayRank already equals rank.
 * animateScore must run after init. It counts points from displayScore up to score with rising
 * sound pitch, and if the rank changed it pops in the badge for the new rank. While the popup is
 * active, the row's content is hidden when its backing image is culled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using com.absolute.data;

using TMPro;

public class LeaderboardItem : MonoBehaviour
{
    LeaderboardPopup _leaderboardPopup;
    LeaderboardPlayerContext _playerContext;
    public LeaderboardPlayerContext playerContext { get { return _playerContext; }  }
    [SerializeField]
    UserDisplay _userDisplay;
    [SerializeField]
    GameObject _placeContainer;
    [SerializeField]
    GameObject _contentContainer;
    public GameObject contentContainer { get { return _contentContainer; }  }
    [SerializeField]
    InfoBubbleButton _infoBubbleButton;
    [SerializeField]
    Image _crownImage;
    [SerializeField]
    Image _backingImage;
    [SerializeField]
    RectTransform _rectTransform;
    public RectTransform rectTransform { get { return _rectTransform; } }
    [SerializeField]
    TMP_Text _crownNumberText;
    [SerializeField]
    TMP_Text _placeText;
    [SerializeField]
    TMP_Text _pointText;
    [SerializeField]
    List<Image> _crownDecorImages = new List<Image>();
    int _index;
    public int index { get { return _index; } }
    bool _showing = false;
    void Awake()
    {
        // The backing image stands in for the whole row: when its cull state changes, the content
        // container is switched off or on to match.
        _backingImage.onCullStateChanged.AddListener(onCull);        
    }
    void onCull(bool culled)
    {
        // Relies on init having set the popup. Unity cannot start a coroutine on an inactive
        // object, so nothing happens while the popup is hidden.
        if (_leaderboardPopup.gameObject.activeSelf)
        {
            _leaderboardPopup.StartCoroutine(activateContent(culled == false));
        }
    }
    System.Collections.IEnumerator activateContent(bool activate)
    {
        // The content is toggled at the end of the frame rather than inside the cull callback
        // itself.
        yield return new WaitForEndOfFrame();
        _contentContainer.SetActive(activate);
    }

    /// <summary>
    /// index is only stored for callers. Passing no infoBubble hides the info button.
    /// </summary>
    public void init(LeaderboardPopup leaderboardPopup, LeaderboardPlayerContext leaderboardPlayer, Color backingColor, int index, InformationBubble infoBubble = null)
    {
        _index = index;
        _leaderboardPopup = leaderboardPopup;
        _playerContext = leaderboardPlayer;
        _backingImage.color = backingColor;
        // Both badges start hidden so that at most one is turned on below.
        _placeContainer.SetActive(false);
        _crownImage.gameObject.SetActive(false);
        _infoBubbleButton._infoBubble = infoBubble;
        _infoBubbleButton.gameObject.SetActive(infoBubble != null);

        // The local player's row is filled from UserInfo.instance instead of the leaderboard
        // entry.
        if (leaderboardPlayer.isUser)
        {
            _userDisplay.init(UserInfo.instance);
        }else
        {
            _userDisplay.init(leaderboardPlayer);
        }


        // Each case shows its badge only when displayRank equals rank. For example, with
        // displayRank 5 and rank 2 the default branch shows nothing, and animateScore later
        // reveals a crown for 2.
        switch(leaderboardPlayer.displayRank)
        {
            case 1:
                if (leaderboardPlayer.displayRank == leaderboardPlayer.rank)
                {
                    _crownImage.gameObject.SetActive(true);
                    _crownImage.material = _leaderboardPopup.goldCrownMaterial;
                    _crownNumberText.text = leaderboardPlayer.displayRank.ToString();
                    for ( int i = 0; i < _crownDecorImages.Count; i++)
                    {
                        _crownDecorImages[i].material = _leaderboardPopup.goldCrownMaterial;
                        _crownDecorImages[i].gameObject.SetActive(true);
                    }
                }
                break;
            case 2:
                if (leaderboardPlayer.displayRank == leaderboardPlayer.rank)
                {
                    _crownImage.gameObject.SetActive(true);
                    // Place 2 clears the material, so the crown and decor images use Unity's
                    // default UI material.
                    _crownImage.material = null;
                    _crownNumberText.text = leaderboardPlayer.displayRank.ToString();
                    for ( int i = 0; i < _crownDecorImages.Count; i++)
                    {
                        _crownDecorImages[i].material = null;
                        _crownDecorImages[i].gameObject.SetActive(true);
                    }
                }
                break;
            case 3:
                if (leaderboardPlayer.displayRank == leaderboardPlayer.rank)
                {
                    _crownImage.gameObject.SetActive(true);
                    _crownImage.material = _leaderboardPopup.bronzeCrownMaterial;
                    _crownNumberText.text = leaderboardPlayer.displayRank.ToString();
                    for (int i = 0; i < _crownDecorImages.Count; i++)
                    {
                        _crownDecorImages[i].material = _leaderboardPopup.bronzeCrownMaterial;
                        _crownDecorImages[i].gameObject.SetActive(true);
                    }
                }
                break;
            default:
                if (leaderboardPlayer.displayRank == leaderboardPlayer.rank)
                {
                    _placeContainer.SetActive(true);
                    _placeText.text = leaderboardPlayer.displayRank.ToString();
                }

                // Rows below third never show crown decor, even when the place number is hidden.
                for (int i = 0; i < _crownDecorImages.Count; i++)
                {
                    _crownDecorImages[i].gameObject.SetActive(false);
                }
                break;
        }

        // "n0" adds group separators and no decimals; for example, 12345 shows as "12,345" in an
        // English culture. The size tag shrinks the " Pts" suffix.
        _pointText.text = string.Format("{0}<size=-30> Pts</size>", leaderboardPlayer.displayScore.ToString("n0"));

	    show();

    }
	void show()
	{
        // Clears any rotation before the elastic scale to full size.
        _rectTransform.localEulerAngles = Vector3.zero;
        LeanTween.ScaleTo(gameObject, Vector3.one, 0.5f, 0f).setEase(LeanTweenType.easeOutElastic);
    }

    public void animateScore(System.Action onComplete = null)
    {
        // Starts at -1 so the first tween update counts as a change.
        int lastValue = -1;


        int count = 0;

        int diff = _playerContext.score - _playerContext.displayScore;


        float maxPitchRise = 0.25f;

        // Spreads a 0.25 pitch rise over the point gain. For example, a gain of 50 gives a step of
        // 0.005, so pitch reaches about 1.25 only if every integer is seen. A drop in points gives
        // a negative step and falling pitch. A zero gain avoids division by zero.
        float step = diff != 0 ? maxPitchRise / diff : 0f;

        LeanTween.ValueTo(gameObject, _playerContext.displayScore, _playerContext.score, 0.5f, 0f).setOnUpdate((float value) => {



            // A tick plays only when the integer value changes, so frames that round to the same
            // number stay silent.
            if((int)value != lastValue && _leaderboardPopup.active)
            {

                SoundManager.instance.playSoundAdvanced(SoundManager.Sound.COUNT, 1, 1 + count * step);

                count++;
            }

            lastValue = (int)value;

            _pointText.text = string.Format("{0}<size=-30> Pts</size>", ( (int)value ).ToString("n0"));

        }).setOnComplete(()=> {



            if( onComplete != null)
            {
                onComplete();
            }
            // After a short delay, the shared audio source's pitch is set back to 1 so later
            // sounds are not left raised.
            Utils.leanSetTimeout(0.1f, ()=> {
                SoundManager.instance.audioSource.pitch = 1;
            });
        });


        // The points text grows to 1.2 over half a second. The second tween, delayed by 0.5 s,
        // brings it back to 1 with an elastic ease.
        LeanTween.ScaleTo(_pointText.gameObject, Vector3.one * 1.2f, 0.5f, 0f);
        LeanTween.ScaleTo(_pointText.gameObject, Vector3.one, 1, 0.5f).setEase(LeanTweenType.easeOutElastic);



        // When the rank did not change, init already showed the right badge, so only the score
        // animates.
        if( _playerContext.displayRank == _playerContext.rank)
        {
            return;
        }

        if (_playerContext.rank < 4)
        {

            switch (_playerContext.rank)
            {
                case 1:

                    _crownImage.material = _leaderboardPopup.goldCrownMaterial;
                    for (int i = 0; i < _crownDecorImages.Count; i++)
                    {

                        // Each decor image starts at zero scale and grows in 0.15 s after the
                        // previous one. For example, the third starts at 0.3 s.
                        _crownDecorImages[i].transform.localScale = Vector2.zero;
                        _crownDecorImages[i].material = _leaderboardPopup.goldCrownMaterial;
                        _crownDecorImages[i].gameObject.SetActive(true);

                        LeanTween.ScaleTo(_crownDecorImages[i].gameObject, Vector3.one, 0.25f, i * 0.15f).setEase(LeanTweenType.easeOutBack);
                    }
                    break;
                case 2:

                    _crownImage.material = null;
                    for (int i = 0; i < _crownDecorImages.Count; i++)
                    {
                        _crownDecorImages[i].transform.localScale = Vector2.zero;
                        _crownDecorImages[i].material = null;
                        _crownDecorImages[i].gameObject.SetActive(true);

                        LeanTween.ScaleTo(_crownDecorImages[i].gameObject, Vector3.one, 0.25f, i * 0.15f).setEase(LeanTweenType.easeOutBack);
                    }
                    break;
                case 3:

                    _crownImage.material = _leaderboardPopup.bronzeCrownMaterial;
                    for (int i = 0; i < _crownDecorImages.Count; i++)
                    {
                        _crownDecorImages[i].transform.localScale = Vector2.zero;
                        _crownDecorImages[i].material = _leaderboardPopup.bronzeCrownMaterial;
                        _crownDecorImages[i].gameObject.SetActive(true);

                        LeanTween.ScaleTo(_crownDecorImages[i].gameObject, Vector3.one, 0.25f, i * 0.15f).setEase(LeanTweenType.easeOutBack);
                    }
                    break;
            }

            // The crown grows from zero after a 0.5 s delay and plays a hit sound as it starts, if
            // the popup is still active.
            _crownImage.transform.localScale = Vector3.zero;
            _crownNumberText.text = _playerContext.rank.ToString();
            _crownImage.gameObject.SetActive(true);
            LeanTween.ScaleTo(_crownImage.gameObject, Vector3.one, 0.5f, 0.5f).setOnStart(() => {

                if (_leaderboardPopup.active)
                {
                    SoundManager.instance.playSoundAdvanced(SoundManager.Sound.POSITIVE_HIT, 1, 1);
                }


            }).setEase(LeanTweenType.easeOutElastic);

        }
        else
        {

            // For places 4 and below, the place number pops in the same way as the crown.
            _placeContainer.transform.localScale = Vector3.zero;
            _placeText.text = _playerContext.rank.ToString();
            _placeContainer.gameObject.SetActive(true);
            LeanTween.ScaleTo(_placeContainer, Vector3.one, 0.5f, 0.5f).setOnStart(() => {

                if (_leaderboardPopup.active)
                {
                    SoundManager.instance.playSoundAdvanced(SoundManager.Sound.POSITIVE_HIT, 1, 1);
                }

            }).setEase(LeanTweenType.easeOutElastic);

        }
    }
}
