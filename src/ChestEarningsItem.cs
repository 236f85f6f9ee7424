/*
 * Shows one line of a chest's earnings with a reward type fixed in the inspector. init decides
 * whether the line appears at all, then writes its amount text. For tickets, coins, power-ups and
 * keys it also spawns a particle prefab from Resources as a child, while DAUB loads its image
 * asynchronously and tints it. animateParticles, called later, plays a type-specific sound and
 * bursts those particles, so it depends on a successful init.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.absolute.data;

public class ChestEarningsItem : MonoBehaviour {
  public enum ChestEarningsType {
    TICKETS,
    COINS,
    POWERUPS,
    KEYS,
    FAST_COLLECT,
    DOUBLE_XP,
    DAUB,
  }

  [SerializeField]
  private ChestEarningsType _type;
  [SerializeField]
  private RectTransform _rect;
  [SerializeField]
  private AsyncDaubberImage _daubAsyncImage;
  [SerializeField]
  private Image _daubImage;
  [SerializeField]
  private CanvasGroup _canvasGroup;
  [SerializeField]
  private TMP_Text _amountText;

  /// <summary>
  /// Set only by init for the four types that load a prefab; otherwise it stays null.
  /// </summary>
  private GameObject _particles;
  private int _amount;

  public ChestEarningsType type {
    get { return this._type; }
  }

  public RectTransform rect {
    get { return this._rect; }
  }

  public bool init(int amount) {
    // Amounts below 1 hide the line and return false so the caller can skip it.
    if (amount < 1) {
      this.gameObject.SetActive(false);
      return false;
    }

    this._amount = amount;
    this.gameObject.SetActive(true);

    switch(this._type) {
      case ChestEarningsType.COINS:
        // "n0" adds the current culture's group separators and drops decimals, e.g. 12500 shows as
        // "+12,500" in English.
        this._amountText.text = string.Format("+{0}", amount.ToString("n0"));
        this._particles = Instantiate(Resources.Load("Plosions/Coinplosion"), this.gameObject.transform) as GameObject;
      break;
      case ChestEarningsType.POWERUPS:
        this._amountText.text = string.Format("+{0}", amount.ToString("n0"));
        this._particles = Instantiate(Resources.Load("Plosions/Powerplosion"), this.gameObject.transform) as GameObject;
      break;
      case ChestEarningsType.TICKETS:
        this._amountText.text = string.Format("+{0}", amount.ToString("n0"));
        this._particles = Instantiate(Resources.Load("Plosions/Ticketplosion"), this.gameObject.transform) as GameObject;
      break;
      case ChestEarningsType.KEYS:
        this._amountText.text = string.Format("+{0}", amount.ToString("n0"));
        this._particles = Instantiate(Resources.Load("Plosions/Keyplosion"), this.gameObject.transform) as GameObject;
      break;
      case ChestEarningsType.FAST_COLLECT:
      case ChestEarningsType.DOUBLE_XP:
        // The amount is read as minutes: 120 becomes 2 and shows "+2 HOURS".
        this._amountText.text = string.Format("+{0} HOURS", (amount / 60f).ToString("n0"));
      break;
      case ChestEarningsType.DAUB:
        this._daubAsyncImage.Execute(amount, (success) => {
          // The image is tinted only when the load succeeded and the image reference is set.
          if (this._daubImage != null && success) {
            this._daubImage.applyDaubColor(UserInfo.instance.DaubColor);
          }
        });
      break;
    }

    return true;
  }

  public void animateParticles() {
    // Without particles from init, nothing happens here, sound included.
    if (this._particles != null) {
      switch(this._type) {
        case ChestEarningsType.COINS:
          // Coins always emit 50 particles whatever was earned; the other types emit their stored
          // amount.
          this._amount = 50;
          SoundManager.instance.playSound(SoundManager.Sound.COIN_GAIN);
        break;
        case ChestEarningsType.POWERUPS:
          SoundManager.instance.playSound(SoundManager.Sound.POWERUP_INSTAWIN);
        break;
        case ChestEarningsType.TICKETS:
          SoundManager.instance.playSound(SoundManager.Sound.POWERUP_TICKET);
        break;
        case ChestEarningsType.KEYS:
          SoundManager.instance.playSound(SoundManager.Sound.GAIN_AVATAR);
        break;
        case ChestEarningsType.FAST_COLLECT:
        case ChestEarningsType.DOUBLE_XP:
          SoundManager.instance.playSound(SoundManager.Sound.POWERUP_READY);
        break;
        case ChestEarningsType.DAUB:
          SoundManager.instance.playSound(SoundManager.Sound.DAUB_XP);
        break;
      }

      this._particles.GetComponent<ParticleSystem>().Emit(this._amount);
    }
  }
}
