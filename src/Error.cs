/*
 * Shows a message popup through PopupManager. showMessage sets the closeAllOnOpen flag on the
 * ERROR popup context and opens that popup. In the open callback it fills the texts, stores the
 * confirm and cancel callbacks, and shows the cancel and close buttons only when a cancel callback
 * is given. The click handlers play a sound, pass the popup to the stored callback, then close it
 * if closeOnComplete is set. close plays the hide animation before the base close runs.
 */
using System;
using UnityEngine;
using TMPro;
using com.absolute.system;

public class Error : Popup
{
    [SerializeField]
    private TMP_Text messageText;

    [SerializeField]
    private TMP_Text titleText;

    [SerializeField]
    private TMP_Text confirmText;

    [SerializeField]
    private TMP_Text cancelText;

    [SerializeField]
    private GameObject cancelButton;

    [SerializeField]
    private GameObject closeButton;

    private Action<Error> _onConfirm;
    private Action<Error> _onCancel;

    /// <summary>
    /// When false, clicks run their callback but leave the popup open. showMessage does not reset
    /// this field.
    /// </summary>
    public bool closeOnComplete = true;

    public static void showMessage(string title, string message, string confirmButtonText = "Ok!", string cancelButtonText = "Cancel", Action<Error> onConfirm = null, Action<Error> onCancel = null, bool closeAllOnOpen_ = true)
    {
        // The closeAllOnOpen flag is set on the ERROR context before opening. If no such
        // context exists, the flag is left as it was.
        PopupContext popupContext = PopupManager.instance.popups.Find((pop) => {
            return pop.popupId == (int)PopupManager.PopupId.ERROR;
        });
        if (popupContext != null)
        {
            popupContext.closeAllOnOpen = closeAllOnOpen_;
        }
        
        PopupManager.instance.openPopup(PopupManager.PopupId.ERROR, (Error popup) =>
        {
            popup._onConfirm = onConfirm;
            popup._onCancel = onCancel;

            if (popup.titleText != null)
            {
                popup.titleText.text = title;
            }

            if (popup.messageText != null)
            {
                popup.messageText.text = message;
            }

            if (popup.confirmText != null)
            {
                popup.confirmText.text = confirmButtonText;
            }


            // Both buttons start hidden, so a call without onCancel shows only the confirm button.
            popup.cancelButton.SetActive(false);
            popup.closeButton.SetActive(false);
            if (onCancel != null)
            {
                if (popup.cancelText != null)
                {
                    popup.cancelText.text = cancelButtonText;
                }

                popup.cancelButton.SetActive(true);
                popup.closeButton.SetActive(true);
            }

            popup.show(true);
        });
    }

    public override void reset()
    {
        closeButton.SetActive(false);
        cancelButton.SetActive(false);
        base.reset();
    }

    /// <summary>
    /// The callback runs before the closeOnComplete check, so a callback that sets closeOnComplete
    /// to false keeps this popup open.
    /// </summary>
    public void onConfirmClick()
    {
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        if (_onConfirm != null)
        {
            _onConfirm(this);
        }

        if (closeOnComplete)
        {
            close();
        }
    }

    public void onCancelClick()
    {
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        if (_onCancel != null)
        {
            _onCancel(this);
        }

        if (closeOnComplete)
        {
            close();
        }
    }

    /// <summary>
    /// The base close runs only in the hide animation's completion callback, so the popup stays up
    /// until that animation ends.
    /// </summary>
    public override void close()
    {
        show(false, () =>
        {
            base.close();
        });
    }
       
}
