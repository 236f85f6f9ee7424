/*
 * Animates a tab's width between its active and inactive sizes with an elastic ease.
 */
using UnityEngine;

public class ContentCategoryTab : MonoBehaviour {
  [SerializeField]
  private RectTransform _rect;
  [SerializeField]
  private float _activeWidth;
  [SerializeField]
  private float _inactiveWidth;

  public void select(bool shouldSelect) {
    var to = shouldSelect ? this._activeWidth : this._inactiveWidth;

    // Tweens are named after this object, so a new select cancels the running one; tabs sharing a
    // name cancel each other's.
    LeanTween.StopByName(this.name);
    LeanTween.ValueTo(this.gameObject, this._rect.sizeDelta.x, to, 0.75f, 0f).setOnUpdate((float value) => {
      this._rect.sizeDelta = new Vector2(value, this._rect.sizeDelta.y);
    }).setEase(LeanTweenType.easeOutElastic).setName(this.name);
  }
}
