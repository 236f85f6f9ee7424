/*
 * Runs a stamp power-up square. Init gives both icons the same random stamp sprite.
 * AnimateSetSquare swings the foreground stamp from side to side in a randomly mirrored direction,
 * settles it at the centre, shows the background icon and fades the foreground away.
 * HandleSelectSquare sets a row on each particle material, restarts the particles, plays the stamp
 * daub sound and starts the XP gain half a second later.
 */
using UnityEngine;
using System.Collections.Generic;

public class BingoSquareStamp : BingoSquareBase {
    [SerializeField] private List<Sprite> _stampSprites;
    [SerializeField] private List<ParticleSystemRenderer> _stampParticleRenderers;

	public override void Init(int number_) {
		base.Init(number_);

		// Random.Range with int bounds excludes the upper bound, so the index is 0 to 3 and
		// _stampSprites needs at least four entries.
		int random = Random.Range(0, 4);
		_backgroundIcon.sprite = _stampSprites[random];
		_foregroundIcon.sprite = _stampSprites[random];
	}

	public override void AnimateSetSquare(float delay_, bool instant_ = false) {
		if (instant_) {
			delay_ /= 3;
		}
		else {
			Utils.leanSetTimeout(delay_, delegate() {
				SoundManager.instance.playSound(SoundManager.Sound.POWERUP_STAMP);
			});
		}


		// dir is 1 or -1 and mirrors the whole motion. With dir = 1, the non-instant path starts
		// at (-70, 60) tilted -8°, swings to (70, 40) tilted 8°, back to (-70, 20), then to the
		// origin.
		int dir = 1;
		if (Random.Range(0, 2) > 0) {
			dir = -1;
		}

		_foregroundIcon.gameObject.SetActive(true);
		if (!instant_) {
			_foregroundIcon.transform.localPosition = new Vector3(70 * -dir, 60, 0);
			_foregroundIcon.transform.eulerAngles = new Vector3(0, 0, 8 * -dir);

			LeanTween.MoveToLocal(_foregroundIcon.gameObject, new Vector3(70 * dir, 40, 0), 0.6f, delay_).setEase(LeanTweenType.easeInOutSine);
			LeanTween.RotateToLocal(_foregroundIcon.gameObject, new Vector3(0, 0, 8 * dir), 0.6f, delay_).setEase(LeanTweenType.easeInOutSine);

			LeanTween.MoveToLocal(_foregroundIcon.gameObject, new Vector3(70 * -dir, 20, 0), 0.7f, delay_ + 0.6f).setEase(LeanTweenType.easeInOutSine);
			LeanTween.RotateToLocal(_foregroundIcon.gameObject, new Vector3(0, 0, 8 * -dir), 0.7f, delay_ + 0.6f).setEase(LeanTweenType.easeInOutSine);

			// The settle starts at delay_ + 1.3 (0.6 + 0.7) and ends at delay_ + 2.05, so the
			// background shows before the 2 s fade that begins at delay_ + 2.25.
			LeanTween.RotateToLocal(_foregroundIcon.gameObject, new Vector3(0, 0, 0), 0.75f, delay_ + 1.3f).setEase(LeanTweenType.easeInOutSine);
			LeanTween.MoveToLocal(_foregroundIcon.gameObject, new Vector3(0, 0, 0), 0.75f, delay_ + 1.3f).setEase(LeanTweenType.easeInOutSine).setOnComplete(delegate() {
				_backgroundIcon.gameObject.SetActive(true);
			});
			LeanTween.ScaleFrom(_foregroundIcon.gameObject, Vector3.zero, 0.5f, delay_).setEase(LeanTweenType.linear);
			LeanTween.FadeTo(_foregroundIcon.gameObject, 0, 2, delay_ + 2.25f, true).setOnComplete(delegate() {
				_foregroundIcon.gameObject.SetActive(false);
			});
		}
		else {
			// Instant placement starts on the opposite side and skips the middle swing, so the
			// stamp reaches the origin at delay_ + 1.35, just before the fade at delay_ + 1.45.
			_foregroundIcon.transform.localPosition = new Vector3(70 * dir, 60, 0);
			_foregroundIcon.transform.eulerAngles = new Vector3(0, 0, 8 * dir);

			LeanTween.MoveToLocal(_foregroundIcon.gameObject, new Vector3(70 * -dir, 30, 0), 0.6f, delay_ + 0.1f).setEase(LeanTweenType.easeInOutSine);
			LeanTween.RotateToLocal(_foregroundIcon.gameObject, new Vector3(0, 0, 8 * -dir), 0.6f, delay_ + 0.1f).setEase(LeanTweenType.easeInOutSine);

			LeanTween.RotateToLocal(_foregroundIcon.gameObject, new Vector3(0, 0, 0), 0.6f, delay_ + 0.75f).setEase(LeanTweenType.easeInOutSine);
			LeanTween.MoveToLocal(_foregroundIcon.gameObject, new Vector3(0, 0, 0), 0.6f, delay_ + 0.75f).setEase(LeanTweenType.easeInOutSine).setOnComplete(delegate() {
				_backgroundIcon.gameObject.SetActive(true);
			});
			LeanTween.ScaleFrom(_foregroundIcon.gameObject, Vector3.zero, 0.5f, delay_).setEase(LeanTweenType.linear);
			LeanTween.FadeTo(_foregroundIcon.gameObject, 0, 1.5f, delay_ + 1.45f, true).setOnComplete(delegate() {
				_foregroundIcon.gameObject.SetActive(false);
			});
		}
	}

	public override void HandleSelectSquare(BingoSquare square_) {
		for (int i=0; i < _stampParticleRenderers.Count; ++i) {
            // StampRank is shifted to a zero-based row: rank 1 selects row 0. Reading .material
            // gives each renderer its own material instance, so each renderer is set in turn.
            _stampParticleRenderers[i].material.SetInt("_Row", ((int)square_.StampRank) - 1);
		}
        // Turning the effects object off and on again restarts its enable-time playback, even if
        // it was already active.
        _particleEffects.SetActive(false);
		_particleEffects.SetActive(true);
	
        SoundManager.instance.playSound(SoundManager.Sound.DAUB_STAMP);

		Utils.leanSetTimeout(0.5f, delegate() {
            square_.DaubObject.AnimateXpGain();
		}, gameObject);
	}
}
