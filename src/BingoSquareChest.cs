/*
 * Chest special square. The set-up stretches and fades in the foreground icon, reveals the
 * background icon, then shrinks the foreground away at delay + 0.7 s. On daub it restarts the
 * particles, plays the chest sound and shows the default XP gain after 0.8 s.
 */
using UnityEngine;

public class BingoSquareChest : BingoSquareBase
{
    public override void AnimateSetSquare(float delay_, bool instant_ = false)
    {
        // An instant set-up runs the same tweens at a third of the delay and without the power-up
        // sound; for example, 0.9 s becomes 0.3 s.
        if (instant_)
        {
            delay_ /= 3;
        }
        else
        {
            Utils.leanSetTimeout(delay_, () => {
                SoundManager.instance.playSound(SoundManager.Sound.POWERUP_CHEST);
            }, null);
        }

        _foregroundIcon.gameObject.SetActive(true);
        _foregroundIcon.transform.localScale = Vector3.one * 1.2f;

        LeanTween
            .ScaleFrom(
                _foregroundIcon.gameObject,
                new Vector3(5, 0, 1),
                .35f,
                delay_)
            .setEase(LeanTweenType.easeOutBack);
        LeanTween
            .FadeFrom(
                _foregroundIcon.gameObject,
                0.25f,
                .35f,
                delay_)
            .setOnComplete(() =>
            {
                _backgroundIcon.gameObject.SetActive(true);
            });

        LeanTween
            .ScaleTo(
                _foregroundIcon.gameObject,
                Vector3.zero,
                .35f,
                delay_ + 0.7f)
            .setOnComplete(() =>
            {
                _foregroundIcon.gameObject.SetActive(false);
            });
    }

    public override void HandleSelectSquare(BingoSquare square_)
    {
        // Switching the particles off and then on restarts them even if they are still active.
        _particleEffects.SetActive(false);
        _particleEffects.SetActive(true);
        SoundManager.instance.playSound(SoundManager.Sound.CHEST);

        Utils.leanSetTimeout(
            .8f,
            () => {
                square_.DaubObject.AnimateXpGain();
            },
            gameObject
        );
    }
}
