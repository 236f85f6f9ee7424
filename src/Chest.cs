/*
 * Drives one chest graphic in the UI. Its type picks a single material shared by the lid, bottom,
 * lock, key and idle images. Its state picks which of two animators is active and which triggers
 * or clips they run. Type and state are set by separate calls but meet at alpha: a disabled chest
 * sits at half opacity, and switchType's fade-in targets that same value. Visibility and type
 * pop-in use named LeanTween tweens, which are stopped before new ones start so repeated calls
 * don't stack.
 */
using System;
using com.absolute.system;
using UnityEngine;
using UnityEngine.UI;

public class Chest : MonoBehaviour {
  public enum ChestState {
    NORMAL,
    DISABLED,
    READY,
    OPEN,
  }

  public enum ChestType {
    NORMAL,
    RARE,
    EPIC,
    NONE,
  }

  [SerializeField]
  private ChestType? _chestType;
  [SerializeField]
  private ChestState _state;
  [SerializeField]
  private RectTransform _rect;
  [SerializeField]
  private CanvasGroup _canvasGroup;
  [SerializeField]
  private Animator _animator;
  [SerializeField]
  private Animator _openAnimator;
  [SerializeField]
  private GameObject _sparkleContainer;
  [SerializeField]
  private Image _lidImage;
  [SerializeField]
  private Image _bottomImage;
  [SerializeField]
  private Image _keyImage;
  [SerializeField]
  private Image _lockImage;
  [SerializeField]
  private Image _idleChestImage;

  public ChestType? chestType {
    get { return this._chestType; }
  }

  public ChestState state {
    get { return this._state; }
  }

  public RectTransform rect {
    get { return this._rect; }
  }

  public CanvasGroup canvasGroup {
    get { return this._canvasGroup; }
  }

  public Animator animator {
    get { return this._animator; }
  }

  private Animator openAnimator {
    get { return this._openAnimator; }
  }

  public GameObject sparkleContainer {
    get { return this._sparkleContainer; }
  }

  /// <summary>
  /// When hiding, the object is deactivated only after the fade ends; when showing, it is activated
  /// before the fade starts. An earlier fade still running is stopped first.
  /// </summary>
  public void show(bool shouldShow, bool instant = false, float time = 0.5f) {
    var toAlpha = shouldShow ? 1f : 0f;
    // Stopped first in both branches, so an earlier fade can't keep changing alpha after an
    // instant show.
    LeanTween.StopByName(this._canvasGroup.gameObject, "tstween");

    if (instant) {
      this._canvasGroup.alpha = toAlpha;
      this.gameObject.SetActive(shouldShow);
      return;
    }
    
    if (shouldShow) {
      this.gameObject.SetActive(true);
    }

    LeanTween.alphaCanvas(this._canvasGroup, toAlpha, time).setName("tstween").setOnComplete(() => {
      if (!shouldShow) {
        this.gameObject.SetActive(false);
      }
    });
  }

  public void switchType(ChestType type, bool instant = false, Action onScaleDownComplete = null) {
    // Same-type calls return at once: no tweens run and onScaleDownComplete is not called, so the
    // callback fires only on a real change.
    if (this._chestType.HasValue && this._chestType.Value == type) {
      return;
    }

    this._chestType = type;
    // Stops this chest's named tweens so a new switch doesn't fight a pop-in still running.
    LeanTween.StopByName(this.gameObject, "tctween");
    LeanTween.StopByName(this._canvasGroup.gameObject, "tatween");

    if (instant) {
      if (onScaleDownComplete != null) {
        // In the instant path the callback runs before alpha, scale and materials are reset.
        onScaleDownComplete();
      }

      // A stopped pop-in leaves the chest where it was, so its end values are set here.
      this._canvasGroup.alpha = this._state == ChestState.DISABLED ? 0.5f : 1f;
      this.transform.localScale = Vector3.one;
      this.setChestMaterials(this._chestType.Value);
      return;
    }

    // Non-instant switch: the chest is hidden and enlarged to 1.5x, then fades in over 0.35 s
    // (to half, when disabled) while springing back to 1x.
    this._canvasGroup.alpha = 0f;
    this.transform.localScale = Vector3.one * 1.5f;

    if (onScaleDownComplete != null) {
      // Here the callback runs after the chest is hidden and enlarged but before the new materials
      // are applied.
      onScaleDownComplete();
    }

    this.setChestMaterials(this._chestType.Value);
    LeanTween.alphaCanvas(this._canvasGroup, this._state == ChestState.DISABLED ? 0.5f : 1f, 0.35f).setName("tatween");
    LeanTween.ScaleTo(this.gameObject, Vector3.one, 1f, 0f).setEase(LeanTweenType.easeOutElastic).setName("tctween");
  }

  private void setChestMaterials(ChestType type) {
    var material = MainGame.instance.chestMaterials.materialByType(type);

    // Key and idle images are optional and null-checked; lid, bottom and lock are used without a
    // check.
    if (this._keyImage != null) {
      this._keyImage.material = material;
    }

    this._lidImage.material = this._bottomImage.material = this._lockImage.material = material;

    if (this._idleChestImage != null) {
      this._idleChestImage.material = material;
    }

    if (this._sparkleContainer != null) {
      // Sparkles show only for EPIC and are hidden for every other type, NONE included.
      this._sparkleContainer.SetActive(type == ChestType.EPIC);
    }
  }

  public void switchState(ChestState stateToSet) {
    // Repeating the current state does nothing, so calling switchState with it again won't
    // re-apply that state's setup, such as the alpha reset.
    if (this._state == stateToSet) {
      return;
    }

    this._state = stateToSet;

    switch(this._state) {
      case ChestState.NORMAL:
        this.setNormalState();
      break;
      case ChestState.DISABLED:
        this.setDisabledState();
      break;
      case ChestState.READY:
        this.setReadyState();
      break;
      case ChestState.OPEN:
        this.setOpenState();
      break;
    }
  }

  private void setDisabledState() {
    this._animator.gameObject.SetActive(true);
    this._openAnimator.gameObject.SetActive(false);
    this._animator.SetTrigger("Idle");
    // Any pending Ready trigger is cleared so the animator can't move on to Ready later.
    this._animator.ResetTrigger("Ready");
    this._canvasGroup.alpha = 0.5f;

    if (this._keyImage != null) {
      this._keyImage.gameObject.SetActive(false);
    }

    if (this._sparkleContainer != null) {
      this._sparkleContainer.SetActive(false);
    }
  }

  private void setNormalState() {
    this._animator.gameObject.SetActive(true);
    this._animator.SetTrigger("Idle");
    this._animator.ResetTrigger("Ready");

    // The open animator is sent back to Idle only when it was showing, and is hidden either way.
    if (this._openAnimator.gameObject.activeSelf) {
      this._openAnimator.Play("Idle");
    }

    this._openAnimator.gameObject.SetActive(false);
    // Full opacity undoes the 0.5 left by the disabled state.
    this._canvasGroup.alpha = 1f;

    if (this._keyImage != null) {
      this._keyImage.gameObject.SetActive(false);
    }

    if (this._sparkleContainer != null) {
      this._sparkleContainer.SetActive(this._chestType.HasValue && this._chestType.Value == ChestType.EPIC);
    }
  }

  private void setReadyState() {
    // Starts from the normal setup (idle animator shown, open animator hidden, full alpha, key
    // hidden), then overrides the parts that differ.
    this.setNormalState();

    this._animator.SetTrigger("Ready");
    // setNormalState just set Idle; clearing it leaves Ready as the only pending trigger.
    this._animator.ResetTrigger("Idle");

    if (this._keyImage != null) {
      this._keyImage.gameObject.SetActive(true);
    }

    if (this._sparkleContainer != null) {
      this._sparkleContainer.SetActive(this._chestType.HasValue && this._chestType.Value == ChestType.EPIC);
    }
  }

  private void setOpenState() {
    // Only the animators are swapped; alpha, key and sparkles keep whatever the previous state
    // left.
    this._animator.gameObject.SetActive(false);
    this._openAnimator.gameObject.SetActive(true);
    this._openAnimator.Play("Chest_Open");
  }
}
