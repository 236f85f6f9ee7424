/*
 * Shows a round's bingo count as the number above an upper-case label, with a delayed sound and
 * win animation.
 */
using UnityEngine;

public class SummaryBingoDisplay : SummaryDisplayItem {
	private const string BINGO_ANIM = "Win_Animation_Longer";

	[SerializeField]
	private Animator _animator;
	[SerializeField]
	private CanvasGroup canvasGroup;
	[SerializeField]
	private TMPro.TMP_Text amountText;

	public override void init(int amount, float delay = 0f) {
		if(amountText != null) {
			amountText.text = string.Format("{0}\n{1}!", amount.ToString("n0"), Utils.pluralize("BINGO", amount, false).ToUpper());
		}
		animateBingo(delay);
	}

	private void animateBingo(float delay = 0f) {
		// The sound plays after the delay even without an animator; the animation and full alpha
		// need one.
		Utils.leanSetTimeout(delay, () => {
			SoundManager.instance.playSound(SoundManager.Sound.NORMAL_BINGO);
		}, gameObject);
		if(_animator == null) {
			return;
		}
		Utils.leanSetTimeout(delay, () => {
			_animator.Play(BINGO_ANIM);
			canvasGroup.alpha = 1;
		}, gameObject);
	}
}
