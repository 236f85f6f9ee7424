/*
 * Fades a shared overlay in or out through the static show, which uses the instance stored in
 * Awake; repeated calls with the same value do nothing.
 */
using com.absolute.system;
using UnityEngine;

public class LoadingAd : Popup {
    private const float FADE_SECONDS = 0.25f;
    
    private static bool _showingPopup;
    
    [SerializeField] private Animator _animator;

    private static LoadingAd _instance = null;

    private void Awake() {
        _instance = this;
    }

    public override void activate(bool shouldActivate) {
        _animator.enabled = shouldActivate;
        base.activate(shouldActivate);
    }
    
    public static void show(bool shouldShow = true) {
        if (_showingPopup == shouldShow) {
            return;
        }
	    
        _showingPopup = shouldShow;
	    
        // Activated before fading in, while deactivation waits for a fade-out to finish.
        if (_showingPopup) {
            _instance.activate(true);
        }

        var newAlpha = _showingPopup ? 1 : 0;

        // The fade it reverses is stopped, so the two do not both write the alpha.
        LeanTween.Stop(_instance.gameObject);

        // Starts from the current alpha, so a reversal mid-fade continues from where the fade
        // stopped.
        LeanTween.ValueTo(_instance.gameObject, _instance._canvasGroup.alpha, newAlpha, FADE_SECONDS, 0f).setOnUpdate(delegate(float value) {
            _instance._canvasGroup.alpha = value;
        }).setOnComplete(delegate {
            if (!_showingPopup) {
                _instance.activate(false);
            }
        });
    }
}
