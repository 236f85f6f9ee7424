/*
 * Epic chest special square. Its set-up and daub steps match the chest's, using the epic power-up
 * and epic chest sounds. The foreground stretches in, the background appears, and the foreground
 * shrinks away at delay + 0.7 s; on daub, XP shows after 0.8 s.
 */
using UnityEngine;

public class BingoSquareEpicChest : BingoSquareBase
{
    public override void AnimateSetSquare(float delay_, bool instant_ = false)
    {
        // An instant set-up runs the tweens at a third of the delay and without the sound.
        if (instant_)
        {
            delay_ /= 3;
        }
        else
        {
            Utils.leanSetTimeout(delay_, () => {
                SoundManager.instance.playSound(SoundManager.Sound.POWERUP_CHEST_EPIC);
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
        SoundManager.instance.playSound(SoundManager.Sound.CHEST_EPIC);

        Utils.leanSetTimeout(
            .8f,
            () => {
                square_.DaubObject.AnimateXpGain();
            },
            gameObject
        );
    }
}
