/*
 * Shows a loading overlay: show fades the backdrop in over 0.25 seconds and the spinner content
 * after a further 0.5-second delay, keeping both tween ids so hide can stop them before closing.
 * reset zeroes the alphas and stops the tweens so a reopened popup starts hidden.
 */
using com.absolute.system;
using UnityEngine;

public class LoadPopup : Popup {
    private const float FADE_SECONDS = 0.25f;
    private const float DELAY_SECONDS = 0.5f;

    [SerializeField] protected CanvasGroup _content = null;
    [SerializeField] protected Animator _loadingAnim = null;

    int _alphaTweenId;
    int _spinnerTweenId;

    public static void show(bool closeOpenPopups = true) {
        // Set on the registry entry before opening, so this open follows the caller's choice about
        // closing other popups.
        PopupManager.instance.popups[(int)PopupManager.PopupId.POPUP_LOAD].closeAllOnOpen = closeOpenPopups;

        PopupManager.instance.openPopup<LoadPopup>(PopupManager.PopupId.POPUP_LOAD, delegate(LoadPopup popup) {
            popup._canvasGroup.alpha = 0f;
            popup._content.alpha = 0f;

            popup._loadingAnim.enabled = true;

            popup._alphaTweenId = LeanTween.alphaCanvas(
                    popup._canvasGroup, 
                    1f, 
                    FADE_SECONDS
                )
                .setEase(LeanTweenType.easeInOutQuad)
                .uniqueId;

            // Starts from the alpha just set to 0, so if hide comes within half a second the
            // spinner never becomes visible.
            popup._spinnerTweenId = LeanTween.ValueTo(
                    popup._content.gameObject, 
                    popup._content.alpha, 
                    1f, 
                    FADE_SECONDS, 
                    DELAY_SECONDS
                )
                .setOnUpdate(delegate(float value) {
                    popup._content.alpha = value;
                })
                .uniqueId;
        });
    }

    public static void hide() {
        LoadPopup popup = PopupManager.instance.getOpenPopup<LoadPopup>(PopupManager.PopupId.POPUP_LOAD);

        if (popup != null) {
            if (LeanTween.isTweening(popup._alphaTweenId)) {
                LeanTween.Stop(popup._alphaTweenId);
            }
            if (LeanTween.isTweening(popup._spinnerTweenId)) {
                LeanTween.Stop(popup._spinnerTweenId);
            }

            popup._loadingAnim.enabled = false;
            popup.close();
        }
    }
    
    public override void reset() {
        base.reset();

        _canvasGroup.alpha = 0f;
        _content.alpha = 0f;
        _loadingAnim.enabled = false;

        LeanTween.Stop(gameObject, true);
    }
}
