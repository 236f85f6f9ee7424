/*
 * The daub mark placed over a cell. Init hides its parts. AnimateDaub pops in the user's daubber
 * image for a normal daub. AnimateFreeDaub grows it in with a darkness layer and a team overlay,
 * then calls back. The hover-text methods float a reward label over the cell. The daubber image
 * loads asynchronously, so its color is applied in a callback only when loading succeeds.
 */
using com.absolute.data;
using com.absolute.system;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class BingoSquareDaub : MonoBehaviour
{
    [SerializeField] private Image _daubImage;
    [SerializeField] private AsyncDaubberImage _daubberAsyncImage;
    [SerializeField] private GameObject _darknessObject;
    [SerializeField] private Image _overlayImage;
    [SerializeField] private TMP_Text _hoverText;

    private BingoBoard _bingoBoard;

    public void Init(BingoBoard bingoBoard_)
    {
        _bingoBoard = bingoBoard_;
        _daubImage.gameObject.SetActive(false);
        _overlayImage.gameObject.SetActive(false);
        _darknessObject.SetActive(false);
    }

    /// <summary>
    /// Only plain cells (type NONE) show XP here; special cells get their XP label from their
    /// special object's HandleSelectSquare.
    /// </summary>
    public void AnimateDaub(BingoSquare.SpecialSquareType type_, GameObject numberText_)
    {
        if (_daubImage == null)
        {
            return;
        }
        AchievementManager.instance.tryFullCompleteAchievement("daub", BingoGame.instance.currentLocation);

        // The scale is reset to one so each daub pops from 1.25 down to normal size.
        _daubImage.transform.localScale = Vector3.one;
        LeanTween
            .ScaleFrom(_daubImage.gameObject, Vector3.one * 1.25f, 0.15f, 0f)
            .setEase(LeanTweenType.easeOutSine);

        _daubberAsyncImage.Execute(
            UserInfo.instance.Daubber,
            (success) =>
            {
                // The null check covers the image being destroyed before the async load finishes.
                if (_daubImage != null && success)
                {
                    _daubImage.applyDaubColor(UserInfo.instance.DaubColor);
                }
            }
        );

        _daubImage.gameObject.SetActive(true);

        if (numberText_ != null)
        {
            numberText_.gameObject.SetActive(false);
        }

        if (type_ == BingoSquare.SpecialSquareType.NONE)
        {
            AnimateXpGain();
        }
    }

    /// <summary>
    /// Loads daubber 0 instead of the user's daubber. The darkness image is enabled only if a daub
    /// material exists for the current color, and the overlay sprite is chosen by the user's team.
    /// </summary>
    public void AnimateFreeDaub(Action onComplete_, GameObject numberText_, float delay_)
    {
        Utils.leanSetTimeout(delay_, () => {
            SoundManager.instance.playSound(SoundManager.Sound.POWERUP_FREE_DAUB);
        }, null);

        _daubImage.transform.localScale = Vector3.zero;
        _daubberAsyncImage.Execute(0, (success) =>
        {
            if (_daubImage != null && success)
            {
                _daubImage.applyDaubColor(UserInfo.instance.DaubColor);
            }
        });
        _darknessObject.SetActive(true);
        _darknessObject.GetComponent<Image>().enabled = MainGame.instance.daubMaterials[(int)UserInfo.instance.DaubColor] != null;
        _overlayImage.gameObject.SetActive(true);
        _overlayImage.sprite = _bingoBoard.DaubOverlaySprites[(int)UserInfo.instance.Collections.Team];

        // The image grows from zero to 1.3 over 0.15 s after the delay, hides the number at its
        // peak, settles to 1 over 0.15 s, and then runs onComplete_.
        LeanTween
            .ScaleTo(_daubImage.gameObject, new Vector3(1.3f, 1.3f, 0.0f), .15f, delay_)
            .setOnComplete(() => {
                if (numberText_ != null)
                {
                    numberText_.gameObject.SetActive(false);
                }
                LeanTween
                    .ScaleTo(_daubImage.gameObject, Vector3.one, .15f, 0f)
                    .setEase(LeanTweenType.easeInSine)
                    .setOnComplete(() => {
                        if (onComplete_ != null)
                        {
                            onComplete_();
                        }
                    });
            })
            .setEase(LeanTweenType.easeOutSine);

        // Activated at zero scale, so it stays invisible until the delayed grow starts.
        _daubImage.gameObject.SetActive(true);
    }

    /// <summary>
    /// With no amount, the location's per-daub XP is used. An active double-XP boost doubles any
    /// amount; for example, 5 is shown as "+10 xp".
    /// </summary>
    public void AnimateXpGain(int? amount_ = null)
    {
        if (!amount_.HasValue)
        {
            amount_ = BingoGame.instance.currentLocation.xpPerDaub;
        }
        if (BoostManager.instance.activeByType(BoostManager.BoostType.DOUBLE_XP))
        {
            amount_ *= 2;
        }
        AnimateHoverText($"+{amount_.Value} xp");
    }

    public void AnimateCoinGain(int amount_)
    {
        AnimateHoverText($"<color=yellow>+{amount_} coins</color>");
    }

    /// <summary>
    /// Scale and alpha are reset first so a reused label starts fully visible. It pops in from zero
    /// over 0.5 s while fading in over 0.15 s, then shrinks out over 0.25 s after a 0.25 s pause
    /// and deactivates. With no _hoverText assigned, nothing is shown.
    /// </summary>
    public void AnimateHoverText(string text_)
    {
        if (_hoverText == null)
        {
            return;
        }

        _hoverText.text = text_;

        _hoverText.transform.localScale = Vector3.one;
        _hoverText.alpha = 1;

        LeanTween
            .ScaleFrom(
                _hoverText.gameObject,
                Vector3.zero,
                0.5f,
                0f
            )
            .setEase(LeanTweenType.easeOutBack)
            .setOnComplete(() => {
                LeanTween.FadeTo(_hoverText.gameObject, 0f, 0.5f, 0.25f, true);
                LeanTween
                    .ScaleTo(
                        _hoverText.gameObject,
                        Vector3.zero,
                        0.25f,
                        0.25f
                    )
                    .setEase(LeanTweenType.easeInBack)
                    .setOnComplete(() => {
                        _hoverText.gameObject.SetActive(false);
                    });
            });


        LeanTween.FadeFrom(_hoverText.gameObject, 0f, 0.15f, 0f);

        _hoverText.gameObject.SetActive(true);
    }
}
