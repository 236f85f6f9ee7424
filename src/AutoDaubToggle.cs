/*
 * Drives an animated on/off switch for the shared auto-daub flag on BoostManager. Start applies
 * the stored flag with zero-length tweens, and later clicks flip it with short fades and a slide.
 * A click made while a slide is still running is ignored.
 */
using UnityEngine;

public class AutoDaubToggle : MonoBehaviour {

    [SerializeField] private GameObject onText;
    [SerializeField] private GameObject offText;
    [SerializeField] private GameObject onToggle;
    [SerializeField] private GameObject offToggle;

    private bool _daubEnabled;
    private bool _animating;
    private bool _initialized;

    private void Start() {
      toggle(BoostManager.instance.autoDaubOn);
      _initialized = true;
    }

    public void onClick() {
      SoundManager.instance.playSound(SoundManager.Sound.CLICK2);
      toggle();
    }

    private void toggle(bool? enable = null) {

        // Once initialized, a request that matches the current state, or any call during a slide,
        // is ignored; the first call from Start always applies because _initialized is still
        // false.
        if(_initialized && (enable != null && _daubEnabled == enable.Value || _animating)) {
          return;
        }

        // Only the onToggle move's completion callback clears this flag.
        _animating = true;

        _daubEnabled = enable != null ? enable.Value : !_daubEnabled;
        BoostManager.instance.autoDaubOn = _daubEnabled;

        if(onText != null) {
            // Before initialization every duration is zero, so the first bind snaps straight to
            // the stored state instead of animating.
            LeanTween.FadeTo(onText, _daubEnabled ? 1f : 0f, _initialized ? .1f : 0);
        }

        if(offText != null) {
            LeanTween.FadeTo(offText, _daubEnabled ? 0f : 1f, _initialized ? .1f : 0);
        }

        if(onToggle != null) {
            LeanTween.FadeTo(onToggle, _daubEnabled ? 1f : 0f, _initialized ? .25f : 0);
            // Both toggle graphics slide to local x 66 when on and -66 when off, over half a
            // second.
            LeanTween.MoveXToLocal(onToggle, _daubEnabled ? 66f : -66f, _initialized ? .5f : 0).setOnComplete(() => {
              _animating = false;
            });
        }

        if(offToggle != null) {
            LeanTween.FadeTo(offToggle, _daubEnabled ? 0f : 1f, _initialized ? .25f : 0);
            LeanTween.MoveXToLocal(offToggle, _daubEnabled ? 66f : -66f, _initialized ? .5f : 0);
        }

    }

}
