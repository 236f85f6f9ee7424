/*
 * Animates a ticket power-up square: the foreground icon flips upright and scales in, the
 * background icon appears when the scale finishes, then the foreground fades and hides. Selecting
 * the square restarts the particles, plays the ticket daub sound and starts the XP gain after 0.5
 * s.
 */
using UnityEngine;

public class BingoSquareTicket : BingoSquareBase {
	public override void AnimateSetSquare(float delay_, bool instant_ = false) {
		if (instant_) {
			delay_ /= 3;
		}
		else {
			Utils.leanSetTimeout(delay_, delegate() {
				SoundManager.instance.playSound(SoundManager.Sound.POWERUP_TICKET);
			});
		}

		_foregroundIcon.gameObject.SetActive(true);
		// Rotating from 90° on X back to zero over the same 0.5 s as the scale makes the icon flip
		// up as it grows.
		_foregroundIcon.transform.localEulerAngles = new Vector3(90, 0, 0);
		LeanTween.RotateToLocal(_foregroundIcon.gameObject, new Vector3(0, 0, 0), 0.5f, delay_).setEase(LeanTweenType.linear);
		LeanTween.ScaleFrom(_foregroundIcon.gameObject, Vector3.zero, 0.5f, delay_).setEase(LeanTweenType.easeOutBack).setOnComplete(delegate() {
			_backgroundIcon.gameObject.SetActive(true);
		});
		LeanTween.FadeTo(_foregroundIcon.gameObject, 0, 0.25f, delay_ + 1f, true).setOnComplete(delegate() {
			_foregroundIcon.gameObject.SetActive(false);
		});
	}

	public override void HandleSelectSquare(BingoSquare square_) {
        _particleEffects.SetActive(false);
		_particleEffects.SetActive(true);

		SoundManager.instance.playSound(SoundManager.Sound.DAUB_TICKET);

        Utils.leanSetTimeout(0.5f, delegate() {
            square_.DaubObject.AnimateXpGain();
		}, gameObject);
	}
}
