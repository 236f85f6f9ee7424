using UnityEngine;

/// <summary>
/// A tab button of the achievements popup. The click itself is wired to the popup; this only shows
/// whether the tab is the selected one.
/// </summary>
public class CategoryButton : MonoBehaviour {
  [SerializeField]
  private GameObject _selectedObject;
  [SerializeField]
  private GameObject _deselectedObject;

  public void enable(bool selected) {
    _selectedObject.SetActive(selected);
    _deselectedObject.SetActive(!selected);

    // Named after the object so a new call stops the last scale tween.
    LeanTween.StopByName(this.name);
    LeanTween.ScaleTo(this.gameObject, Vector3.one * (selected ? 1f : 0.9f), 0.25f, 0f).setEase(LeanTweenType.easeOutBack).setName(this.name);
  }
}
