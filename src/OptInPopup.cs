/*
 * Popup for email and offer opt-in. It prefills the saved email and the stored offers choice. The
 * toggle rewrites the disclaimer, button text and mascot image and saves the choice at once.
 * Saving checks the email, stores it with the opt-in on the user record, sends an account update
 * and logs an analytics event. Closing without saving logs the same event with Saved set to false.
 * An optional callback runs after the popup hides, unless it is force closed.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptInPopup : com.absolute.system.Popup
{
    [SerializeField]
    private TMP_InputField _emailInputField;

    [SerializeField]
    private TMP_Text _emailDisclaimerText;

    [SerializeField]
    private Toggle _emailAdsToggle;

    [SerializeField]
    private TMP_Text _saveButtonText;

    [SerializeField]
    private GameObject _mascotYesImage;

    [SerializeField]
    private GameObject _mascotNoImage;

    /// <summary>
    /// Callback from open; it is called at most once, then cleared.
    /// </summary>
    private Action _onComplete;

    public static void open(Action onComplete_ = null)
    {
        com.absolute.system.PopupManager.instance.openPopup<OptInPopup>(com.absolute.system.PopupManager.PopupId.OPT_IN, popup =>
        {
            popup._onComplete = onComplete_;
            popup.initialize();
            popup.show();
        });
    }

    public override void close()
    {
        show(false, () => {
            // A force close skips the callback; it also stays unset for a later close.
            if (!isForceClosing && _onComplete != null)
            {
                _onComplete();
                _onComplete = null;
            }
            base.close();
        });
    }

    private void initialize()
    {
        if (_emailInputField != null)
        {
            // A null email shows an empty field.
            _emailInputField.text = com.absolute.data.UserInfo.instance.Email ?? string.Empty;
        }
        // With no stored value, offers count as approved, because the default is 1.
        _emailAdsToggle.isOn = PlayerPrefs.GetInt("hasApprovedAds", 1) == 1;
        // Called by hand so the text and images match the loaded toggle state. Setting isOn alone
        // is not relied on to do this.
        handleEmailAdsToggle(_emailAdsToggle.isOn);
    }

    public void handleEmailAdsToggle(bool approved)
    {
        _emailDisclaimerText.text = approved
            ? "Your email is not visible to other players. It is only used for support staff to contact you or to look up account details and to send new feature updates, coin giveaways, and other special offers."
            : "Your email is not visible to other players. It is only used for support staff to contact you or to look up account details.";
        _saveButtonText.text = approved ? "Looks good! Send me offers!" : "Save email, don't send offers";
        // The choice is saved as soon as the toggle changes, even if the player never presses
        // save.
        PlayerPrefs.SetInt("hasApprovedAds", approved ? 1 : 0);
        _mascotYesImage.SetActive(approved);
        _mascotNoImage.SetActive(!approved);
    }

    public void handleSaveButtonClick()
    {
        // An empty field returns silently: no message, no save and no analytics.
        if (string.IsNullOrEmpty(_emailInputField.text))
        {
            return;
        }

        if (!Utils.IsValidEmail(_emailInputField.text))
        {
            //Show that the address is not an email
            Error.showMessage("Oops!", "Please enter a valid e-mail address.", "Got It!");
            return;
        }

        com.absolute.data.UserInfo.instance.Email = _emailInputField.text;
        com.absolute.data.UserInfo.instance.OptIn = _emailAdsToggle.isOn;
        com.absolute.data.UserInfo.instance.save();
        // The account update goes out after the local save, so the server gets the new email and
        // opt-in.
        AbsoluteWebServices.instance.sendAccountUpdateMessage(null, null, false);

        var eventParams = new Dictionary<string, string>();
        eventParams["OptIn"] = _emailAdsToggle.isOn.ToString();
        eventParams["Saved"] = "true";
        AnalyticsManager.instance.LogEvent(
            "OptInShow",
            eventParams
        );
        close();
    }

    /// <summary>
    /// Logs the same event as saving but with Saved set to false, so analytics can tell dismissals
    /// from saves.
    /// </summary>
    public void handleCloseButtonClick()
    {
        var eventParams = new Dictionary<string, string>();
        eventParams["OptIn"] = _emailAdsToggle.isOn.ToString();
        eventParams["Saved"] = "false";
        AnalyticsManager.instance.LogEvent(
            "OptInShow",
            eventParams
        );
        close();
    }
}
