/*
 * One tile in a stamp popup showing progress for its configured rank: pieces toward the current
 * threshold, a count badge of completed stamps not yet turned in, and a fill that grows into the
 * stamp art. init reads the rank's totals from the popup's progress context and works out the
 * pieces within the current completion step. gainPiece advances that local count and rolls over to
 * the next threshold when it is reached, and bindUI redraws from these fields. Clicking swaps the
 * stamp for its reward avatar, with a sheen for some ranks, and swaps back after five seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StampDisplayItem : MonoBehaviour {

  private const float AVATAR_DISPLAY_SECONDS = 5f;
  private const float PROGRESS_BAR_FILL_TIME = 0.2f;

  private StampContext _stampContext;
  [SerializeField]
  private StampPopup _stampPopup;
  [SerializeField]
  private Image _image;
  [SerializeField]
  private AsyncAvatarImage _asyncAvatarImage;
  [SerializeField]
  private GameObject _amountContainer;
  [SerializeField]
  private AsyncAssetImage _stampFillImage;
  [SerializeField]
  private AsyncAssetImage _stampFillBackingImage;
  [SerializeField]
  private Image _stampFillBackground;
  [SerializeField]
  private CanvasGroup _stampImageCanvasGroup;
  [SerializeField]
  private CanvasGroup _avatarCanvasGroup;
  [SerializeField]
  private TMP_Text _progressText;
  [SerializeField]
  private TMP_Text _amountText;

  [SerializeField]
  private StampProgressContext.StampRank _stampRank;

  /// <summary>
  /// Tween ids are kept so a new bounce or avatar display can stop the running tween first.
  /// </summary>
  private int _scaleTweenId = 0;
  private int _avatarTweenId = 0;
  private int _stampTweenId = 0;
  private int _sheenTweenId = 0;

  private int _currentPieces = 0;
  private int _currentCompletionIndex = 0;
  private int _currentThreshold = 1;
  private int _totalPiecesGained = 0;
  private float _outerMeterSize;

  public StampContext stampContext {
    get {
      return _stampContext;
    }
  }

  public Image image {
    get {
      return _image;
    }
  }

  public int totalPiecesGained { get { return _totalPiecesGained; } }

  /// <summary>
  /// Must run before the other methods. Stamp art for downloaded levels loads from the persistent
  /// data path, otherwise from streaming assets.
  /// </summary>
  public void init(StampContext stampContext) {
    _totalPiecesGained = 0;
    _stampContext = stampContext;
    _asyncAvatarImage.Execute(_stampContext.rewardAvatarIndex);
    string cachePath = _stampPopup.location.isDownloadedLevel ? Application.persistentDataPath : Application.streamingAssetsPath;
    _stampFillImage.Execute(_stampContext.AssetBundleName, _stampContext.StampAssetName, cachePath);
    _stampFillBackingImage.Execute(_stampContext.AssetBundleName, _stampContext.StampAssetName, cachePath);
    int pieceAmount = _stampPopup.stampProgressContext.getPieceAmountByRank(_stampRank);
    _currentCompletionIndex = _stampPopup.stampProgressContext.getCompletionIndexByRank(_stampRank);
    _currentThreshold = StampProgressContext.thresholdByCompletionIndex(_stampPopup.location, _stampRank, _currentCompletionIndex);
    // Subtracts the amount returned for the previous completion index from the rank's total,
    // leaving the pieces in the current step: a total of 13 and an amount of 10 gives 3.
    _currentPieces = pieceAmount - StampProgressContext.pieceAmountByCompletionIndex(_stampPopup.location, _stampRank, _currentCompletionIndex - 1);
    // The meter height is read once here, so later layout changes are not picked up.
    _outerMeterSize = _stampFillBackground.rectTransform.sizeDelta.y;
    bindUI();
  }

  private void bindUI() {
    // The badge shows the completion index minus turnInCount and is hidden when that is zero or
    // less.
    setFullStampAmount(_currentCompletionIndex - _stampPopup.stampProgressContext.turnInCount);
    _progressText.text = string.Format("{0} / {1}", _currentPieces, _currentThreshold);
    float normalizedPieces = ((float)_currentPieces / (float)_currentThreshold);
    setProgressBar(normalizedPieces);
    // Treats the stamp art as 128 units tall and centred in the meter. With a 256 meter it starts
    // at 64; progress 0.5 reaches 128, giving fill (128-64)/128 = 0.5; progress 0.3 reaches 76.8,
    // giving 0.1; full progress gives 1.5, which Image.fillAmount clamps to 1.
    float normalizedStampSize = (_outerMeterSize - 128f) / 2f;
    float normalizedProgressSize = _outerMeterSize * normalizedPieces;
    if (normalizedProgressSize > normalizedStampSize) {
      _stampFillImage.assetImage.fillAmount = (normalizedProgressSize - normalizedStampSize) / 128f;
    } else {
      _stampFillImage.assetImage.fillAmount = 0f;
    }
  }

  private void setFullStampAmount(int amount) {
    _amountContainer.SetActive(amount > 0);
    // "n0" prints no decimals, with group separators from the current culture.
    _amountText.text = amount.ToString ("n0");
  }

  private void setProgressBar(float to, bool instant = false) {
    if (instant) {
      _stampFillBackground.fillAmount = to;
      return;
    }
    LeanTween.ValueTo(gameObject, _stampFillBackground.fillAmount, to, PROGRESS_BAR_FILL_TIME, 0f).setOnUpdate((float value)=>{
      _stampFillBackground.fillAmount = value;
    });
  }

  /// <summary>
  /// Only bronze, silver and gold get a sheen, in two halves: 0 to 0.5 with alpha rising, then
  /// after 0.75 s 0.5 to 1 with alpha falling. The id ends up holding only the second half.
  /// Stopping the earlier tweens first means each click restarts the five-second timer.
  /// </summary>
  private void showAvatar() {
    _asyncAvatarImage.Execute(_stampContext.rewardAvatarIndex);
    _stampImageCanvasGroup.alpha = 0f;
    _avatarCanvasGroup.alpha = 1f;
    LeanTween.Stop(_avatarTweenId);
    LeanTween.Stop(_stampTweenId);
    switch (_stampRank) {
      case StampProgressContext.StampRank.BRONZE:
      case StampProgressContext.StampRank.SILVER:
      case StampProgressContext.StampRank.GOLD:
        LeanTween.Stop(_sheenTweenId);
        _sheenTweenId = LeanTween.ValueTo(gameObject, 0f, 0.5f, 0.75f, 0f).setOnUpdate((float value) => {
          _asyncAvatarImage.avatarImage.material.SetFloat("_SheenValue", value);
          _asyncAvatarImage.avatarImage.material.SetFloat("_SheenAlpha", value);
        })
        .setEase(LeanTweenType.easeInQuad)
        .uniqueId;
        _sheenTweenId = LeanTween.ValueTo(gameObject, 0.5f, 1f, 0.75f, 0f)
        .setOnUpdate((float value) => {
          _asyncAvatarImage.avatarImage.material.SetFloat("_SheenValue", value);
          _asyncAvatarImage.avatarImage.material.SetFloat("_SheenAlpha", 1f - value);
        })
        .setDelay(0.75f)
        .setEase(LeanTweenType.easeOutQuad)
        .uniqueId;
        break;
    }
    _avatarTweenId = Utils.leanSetTimeout(AVATAR_DISPLAY_SECONDS, () => {
      _stampTweenId = LeanTween.alphaCanvas(_stampImageCanvasGroup, 1f, 0.5f).uniqueId;
      _avatarTweenId = LeanTween.alphaCanvas(_avatarCanvasGroup, 0f, 0.5f).uniqueId;
    }, this.gameObject).uniqueId;
  }

  /// <summary>
  /// Shrinks the badge over 0.5 s and redraws at zero scale, so the new count appears as the badge
  /// springs back from 0.5 s on.
  /// </summary>
  public void animateTurnIn() {
    LeanTween.ScaleTo(_amountContainer, Vector3.zero, 0.5f, 0f)
      .setEase(LeanTweenType.easeInBack)
      .setOnComplete(() => {
        bindUI();
      });
    LeanTween.ScaleTo(_amountContainer, Vector3.one, 1f, 0f)
      .setDelay(0.5f)
      .setEase(LeanTweenType.easeOutElastic);
  }

  public void gainPiece() {
    bounce();
    _currentPieces += 1;
    // With a threshold of 5, going from 4 to 5 first draws the full bar. It then resets to 0
    // pieces, moves to the next index and threshold, and two seconds later (5 minus 3) redraws an
    // empty bar with the badge one higher.
    if (_currentPieces >= _currentThreshold) {
      bindUI();
      // Increments once per completed threshold, not once per piece.
      _totalPiecesGained += 1;
      _currentPieces = 0;
      _currentCompletionIndex += 1;
      _currentThreshold = StampProgressContext.thresholdByCompletionIndex(_stampPopup.location, _stampRank, _currentCompletionIndex);
      SoundManager.instance.playSound(SoundManager.Sound.AWARD);
      Utils.leanSetTimeout(AVATAR_DISPLAY_SECONDS - 3f, () => {
        bindUI();
      }, null);
    } else {
      bindUI();
    }
  }

  /// <summary>
  /// Snaps to 0.6 and springs to 0.9 over 0.75 s; stopping the previous scale tween keeps rapid
  /// calls from overlapping.
  /// </summary>
  public void bounce() {
    LeanTween.Stop(_scaleTweenId);
    SoundManager.instance.playSound(SoundManager.Sound.BOUNCE);
    transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
    _scaleTweenId = LeanTween.ScaleTo(gameObject, new Vector3(0.9f, 0.9f, 0.9f), 0.75f, 0f)
      .setEase(LeanTweenType.easeOutElastic)
      .uniqueId;
  }

  public void onClick() {
    showAvatar();
    bounce();
  }
}
