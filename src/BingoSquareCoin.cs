/*
 * Coin special square. The set-up flips the coin icon a full turn around Y while it hops up 30
 * units and back and pulses in scale. It then shows the background icon and fades the foreground
 * out. On daub it plays particles and sound, tries the coin-square achievement, and shows a coin
 * gain followed by an XP gain.
 */
using UnityEngine;

public class BingoSquareCoin : BingoSquareBase
{
    public override void AnimateSetSquare(float delay_, bool instant_ = false)
    {
        // An instant set-up divides the delay by three and skips the power-up sound.
        if (instant_)
        {
            delay_ /= 3;
        }
        else
        {
            Utils.leanSetTimeout(delay_, () => {
                SoundManager.instance.playSound(SoundManager.Sound.POWERUP_COIN);
            }, null);
        }

        _foregroundIcon.gameObject.SetActive(true);
        // Zero scale makes the pulse grow from nothing. The added z offset of 100 lasts only until
        // the hop tween moves the icon back to z 0.
        _foregroundIcon.transform.localScale = Vector3.zero;
        _foregroundIcon.transform.localEulerAngles = Vector3.zero;
        _foregroundIcon.transform.localPosition += new Vector3(0, 0, 100);

        // Each motion is split into two 0.25 s halves chained on completion, so the flip (0 to
        // -180, then to -360 degrees), the hop and the pulse each last 0.5 s after the delay.
        LeanTween
            .RotateToLocal(
                _foregroundIcon.gameObject,
                new Vector3(0, -180, 0),
                0.25f,
                delay_)
            .setEase(LeanTweenType.linear)
            .setOnComplete(() => {
                LeanTween
                    .RotateToLocal(
                        _foregroundIcon.gameObject,
                        new Vector3(0, -360, 0),
                        0.25f,
                        0)
                    .setEase(LeanTweenType.linear);
            });

        LeanTween
            .MoveToLocal(
                _foregroundIcon.gameObject,
                new Vector3(0, 30, 0),
                0.25f,
                delay_)
            .setEase(LeanTweenType.linear)
            .setOnComplete(() => {
                LeanTween
                    .MoveToLocal(
                        _foregroundIcon.gameObject,
                        new Vector3(0, 0, 0),
                        0.25f,
                        0)
                    .setEase(LeanTweenType.linear);
            });

        LeanTween
            .ScaleTo(
                _foregroundIcon.gameObject,
                Vector3.one * 1.5f,
                0.25f,
                delay_)
            .setEase(LeanTweenType.easeOutQuad)
            .setOnComplete(() => {
                LeanTween
                    .ScaleTo(
                        _foregroundIcon.gameObject,
                        Vector3.one,
                        0.25f,
                        0)
                    .setEase(LeanTweenType.easeInQuad)
                    .setOnComplete(() => {
                        // The background appears only once the scale pulse has finished; the
                        // foreground is then faded out and deactivated.
                        _backgroundIcon.gameObject.SetActive(true);
                        LeanTween
                            .FadeTo(
                                _foregroundIcon.gameObject,
                                0,
                                0.25f,
                                0.25f,
                                true)
                            .setOnComplete(() => {
                                _foregroundIcon.gameObject.SetActive(false);
                            });
                    });
            });
    }

    public override void HandleSelectSquare(BingoSquare square_)
    {
        _particleEffects.SetActive(false);
        _particleEffects.SetActive(true);
        SoundManager.instance.playSound(SoundManager.Sound.DAUB_COIN);
        AchievementManager.instance.tryFullCompleteAchievement("coinsquare", BingoGame.instance.currentLocation);

        // The coin text appears at 0.7 s and the XP text at 1.95 s, and both use the same hover
        // text. The coin label's shrink-out finishes at about 1.7 s, before the XP label replaces
        // it.
        Utils.leanSetTimeout(
            .7f,
            () => {
                square_.DaubObject.AnimateCoinGain(BingoGame.instance.currentLocation.coinsPerCoinSquare);
            },
            gameObject
        );

        Utils.leanSetTimeout(
            1.95f,
            () => {
                square_.DaubObject.AnimateXpGain();
            },
            gameObject
        );
    }
}
