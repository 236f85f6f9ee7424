/*
 * One reward slot in the reward popup. init picks the coin or ticket panel and zeroes the text;
 * emit later bursts the matching particles and counts the text up to the amount.
 */
using UnityEngine;
using TMPro;

public class ChestRewardPopupItem : MonoBehaviour {
  [SerializeField]
  private ParticleSystem _ticketParticles;
  [SerializeField]
  private ParticleSystem _coinParticles;
  [SerializeField]
  private GameObject _ticketPanel;
  [SerializeField]
  private GameObject _coinPanel;
  [SerializeField]
  private TMP_Text _amountText;

  private int _amount;
  private ChestRewardType _type;

  public void init(ChestRewardType type, int amount) {
    this._type = type;
    this._amount = amount;
    // The text starts at "+0" so emit's count-up begins from the value already shown.
    this._amountText.text = "+0";

    switch(this._type) {
      case ChestRewardType.COIN:
        this._coinPanel.SetActive(true);
      break;
      case ChestRewardType.TICKET:
        this._ticketPanel.SetActive(true);
      break;
    }
  }

  public void emit() {
    switch(this._type) {
      case ChestRewardType.COIN:
        this._coinParticles.gameObject.SetActive(true);
        // Particles are capped at 25: 300 coins emit 25, while 8 emit 8.
        this._coinParticles.Emit(Mathf.Min(this._amount, 25));
      break;
      case ChestRewardType.TICKET:
        this._ticketParticles.gameObject.SetActive(true);
        this._ticketParticles.Emit(Mathf.Min(this._amount, 25));
      break;
    }

    // Counts up from 0 to the amount, formatting each step with "n0".
    LeanTween.ValueTo(this.gameObject, 0f, this._amount, 0.5f, 0f).setOnUpdate((float value) => {
      this._amountText.text = string.Format("+{0}", value.ToString("n0"));
    });
  }
}
