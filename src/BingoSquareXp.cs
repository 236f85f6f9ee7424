/*
 * Animates an XP square, with the icon scaling in and then fading out, and plays no sound when the
 * square is placed. On selection it restarts the particles, plays the XP daub sound, tries the
 * xpsquare achievement for the current location, and 1.2 s later awards XP.
 */
using UnityEngine;

public class BingoSquareXp : BingoSquareBase {
    public override void AnimateSetSquare(float delay_, bool instant_ = false) {
		if (instant_) {
			delay_ /= 3;
		}
		_foregroundIcon.gameObject.SetActive(true);
		LeanTween.ScaleFrom(_foregroundIcon.gameObject, Vector3.zero, 0.35f, delay_).setEase(LeanTweenType.easeOutBack).setOnComplete(delegate() {
			_backgroundIcon.gameObject.SetActive(true);
		});
		LeanTween.FadeTo(_foregroundIcon.gameObject, 0, 0.25f, delay_ + 1, true).setOnComplete(delegate() {
			_foregroundIcon.gameObject.SetActive(false);
		});
	}

	public override void HandleSelectSquare(BingoSquare square_) {
        _particleEffects.SetActive(false);
		_particleEffects.SetActive(true);
    
		LocationContext location = BingoGame.instance.currentLocation;
		SoundManager.instance.playSound(SoundManager.Sound.DAUB_XP);

		AchievementManager.instance.tryFullCompleteAchievement("xpsquare", location);

		Utils.leanSetTimeout(1.2f, delegate() {
			// The location is captured when the square is selected, so the award is that
			// location's per-daub XP plus its XP-square bonus.
			square_.DaubObject.AnimateXpGain(location.xpPerDaub + location.xpPerXpSquare);
		}, gameObject);
	}
}
