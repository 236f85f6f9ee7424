/*
 * Mirrors the shared auto-daub flag on BoostManager with a button: Start syncs from the flag, each
 * click flips it, and the disabled image shows while it is off.
 */
using UnityEngine;

public class AutoDaubGameToggle : MonoBehaviour {

    [SerializeField] private GameObject _disabledImage;

    private bool _daubEnabled;

    private void Start() {
      Toggle(BoostManager.instance.autoDaubOn);
    }

    public void OnClick() {
      SoundManager.instance.playSound(SoundManager.Sound.CLICK2);
      Toggle();
    }

    private void Toggle( bool? enable_ = null) {
        _daubEnabled = enable_ ?? !_daubEnabled;
        BoostManager.instance.autoDaubOn = _daubEnabled;
        _disabledImage.SetActive(!_daubEnabled);
    }


}
