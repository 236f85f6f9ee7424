/*
 * Animates an instant-win power-up square: after the delay the foreground icon scales in and spins
 * once, the background icon appears when the spin ends, and the foreground then fades out and
 * hides. Selecting the square does nothing.
 */
using UnityEngine;

public class BingoSquareInsta : BingoSquareBase {
    public override void AnimateSetSquare(float delay_, bool instant_ = false) {
		if (instant_) {
			// Instant placement starts every tween at a third of the delay and plays no sound;
			// tween durations stay the same.
			delay_ /= 3;
		}
		else {
			Utils.leanSetTimeout(delay_, delegate() {
				SoundManager.instance.playSound(SoundManager.Sound.POWERUP_INSTAWIN);
			});
		}

		_foregroundIcon.gameObject.SetActive(true);
		LeanTween.ScaleFrom(_foregroundIcon.gameObject, Vector3.zero, 0.35f, delay_).setEase(LeanTweenType.easeOutBack);
		// The spin starts with the scale-in, after delay_.
		LeanTween.rotateAroundLocal(_foregroundIcon.gameObject, Vector3.forward, -360, 0.75f).setEase(LeanTweenType.easeOutSine).setDelay(delay_).setOnComplete(delegate() {
			_backgroundIcon.gameObject.SetActive(true);
		});
		LeanTween.FadeTo(_foregroundIcon.gameObject, 0, 0.25f, delay_ + 1, true).setOnComplete(delegate() {
			_foregroundIcon.gameObject.SetActive(false);
		});
	}
	public override void HandleSelectSquare(BingoSquare square_) {}
}
