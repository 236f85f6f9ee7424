/*
 * Shows one slot of the trade panel. init stores an avatar id or EMPTY, pops the avatar image in
 * from zero scale and binds the slot's visuals, and a click on a filled slot bounces it and asks
 * the popup to remove that trade.
 */
using UnityEngine;

public class AvatarTradeSelectItem : MonoBehaviour
{
    /// <summary>
    /// Marks an unfilled slot; the popup also compares inventory item ids to it.
    /// </summary>
    public const int EMPTY = -1;

    [SerializeField]
    private AvatarTradePopup _tradePopup;

    [SerializeField]
    private GameObject _removeIndicator;
    [SerializeField]
    private AsyncAvatarImage _asyncAvatarImage;

    private int _avatarId = EMPTY;
    /// <summary>
    /// Stored tween ids let a new scale or bounce tween stop the one still running on this slot.
    /// </summary>
    private int _scaleTweenId = 0;
    private int _clickTweenId = 0;

    public int avatarId
    {
        get { return _avatarId; }
    }

    public void init(int avatarId_)
    {
        _avatarId = avatarId_;

        if (_avatarId != EMPTY)
        {
            LeanTween.Stop(_scaleTweenId);

            // The image restarts from zero scale on every non-empty init, so each rebind after a
            // shift animates again.
            _asyncAvatarImage.transform.localScale = Vector3.zero;
            _scaleTweenId = LeanTween.ScaleTo(_asyncAvatarImage.gameObject, Vector3.one, .25f, 0).setEase(LeanTweenType.easeOutQuad).uniqueId;
        }

        bindUI();
    }

    private void bindUI()
    {
        if (_avatarId == EMPTY)
        {
            _removeIndicator.SetActive(false);
            _asyncAvatarImage.gameObject.SetActive(false);
        }
        else
        {
            _asyncAvatarImage.gameObject.SetActive(true);
            _removeIndicator.SetActive(true);

            _asyncAvatarImage.Execute(_avatarId);
        }
    }

    public void bounce()
    {
        LeanTween.Stop(_clickTweenId);
        transform.localScale = Vector3.one * .7f;
        _clickTweenId =  LeanTween.ScaleTo(gameObject, Vector3.one, .75f, 0).setEase(LeanTweenType.easeOutElastic).uniqueId;
    }

    public void onClick()
    {
        bounce();

        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);

        // An empty slot still bounces and plays the click sound but removes nothing.
        if (_avatarId == EMPTY)
        {
            return;
        }

        _tradePopup.removeFromCurrentTrade(this);
    }
}
