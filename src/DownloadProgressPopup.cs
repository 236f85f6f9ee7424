/*
 * Popup that shows the download progress of an HTTPRequest. open gets the shared popup from
 * PopupManager, wires the request's OnProgress to it, resets its texts and confirm button, and
 * sends the request only after the show animation finishes. Progress updates the header percentage
 * and a target fill that Update eases the bar toward. When progress reaches 1 the confirm button
 * appears, and confirming runs onComplete and closes. Aborting before then detaches the request's
 * callback and aborts it without running onComplete.
 */
using BestHTTP;
using System;
using com.absolute.system;
using UnityEngine;
using UnityEngine.UI;

public class DownloadProgressPopup : Popup
{
    [SerializeField]
    private GameObject _confirmButton;

    [SerializeField]
    private Image _progressBarImage;

    [SerializeField]
    private Image _backgroundImage;

    [SerializeField]
    private TMPro.TMP_Text _headerText;

    [SerializeField]
    private TMPro.TMP_Text _subtitleText;

    [SerializeField]
    private TMPro.TMP_Text _confirmText;

    private HTTPRequest _currentRequest;

    private Action _onComplete;

    private string _header;

    private float _currentProgress;

    private bool _finished;

    public static void open(HTTPRequest request, string header, string subtitle, string confirmText, Sprite backgroundSprite = null, Action onComplete = null)
    {
        PopupManager.instance.openPopup<DownloadProgressPopup>(PopupManager.PopupId.DOWNLOAD_PROGRESS, (popup) =>
        {
            // A null request closes the popup right away, before any field is set.
            if (request == null)
            {
                popup.close();
                return;
            }

            // Progress is wired here, before Send, which runs later in the show callback.
            request.OnProgress = popup.OnProgress;

            popup._finished = false;
            // The popup is kept between openings, so the last download's finished state is undone.
            popup._confirmButton.SetActive(false);
            popup._subtitleText.gameObject.SetActive(true);
            popup._currentRequest = request;
            popup._onComplete = onComplete;

            popup._header = header;
            popup._headerText.text = string.Format("{0}<size=-30> (0%)</size>", header);
            popup._subtitleText.text = subtitle;

            if (backgroundSprite != null)
            {
                popup._backgroundImage.sprite = backgroundSprite;
                popup._backgroundImage.color = new Color32(184, 184, 184, 159);
            }
            else
            {
                popup._backgroundImage.color = new Color32(0, 0, 0, 98);
            }

            popup.show (true, () =>
            {
                request.Send();
            });
        });
    }

    void Update()
    {
        // Each frame closes deltaTime * 5 of the remaining gap; at 60 fps that is about 8% per
        // frame, so the bar trails the real progress smoothly.
        _progressBarImage.fillAmount = Mathf.Lerp(_progressBarImage.fillAmount, _currentProgress, Time.deltaTime * 5f);
    }

    public void onConfirmClick()
    {
        if (_onComplete != null) _onComplete();
        close();
    }

    public void abort()
    {
        // Once finished, aborting acts like confirming, so onComplete still runs.
        if ( _finished )
        {
            onConfirmClick();
            return;
        }

        if (_currentRequest != null)
        {
            // Callback is cleared before Abort, so no completion handler on the request is left to
            // act on the aborted download.
            _currentRequest.Callback = null;
            _currentRequest.Abort();
        }

        close();
    }

    public override void close()
    {
        // base.close runs only after the hide animation finishes.
        show(false, () =>
        {
            base.close();
        });
    }

    private void OnRequestComplete()
    {
        _finished = true;

        _subtitleText.gameObject.SetActive(false);

        _confirmButton.SetActive(true);
        LeanTween.ScaleTo(_confirmButton, Vector3.one, 0.5f, 0f).setEase(LeanTweenType.easeOutBack);
    }

    private void OnProgress(HTTPRequest request, long downloaded, long downloadLength)
    {
        // A length of zero (none sent) gives no progress rather than the division's Infinity or NaN.
        var currentProgress = downloadLength > 0 ? (float)downloaded / (float)downloadLength : 0f;

        _currentProgress = currentProgress;
        // Example: 512 of 2048 bytes gives 0.25, and the header reads "header (25%)"; "n0" formats
        // it with no decimals.
        _headerText.text = string.Format("{0}<size=-30> ({1}%)</size>", _header, (currentProgress * 100f).ToString("n0"));

        // Completion comes from progress reaching 1, not from the request's own callback.
        if (_currentProgress >= 1)
        {
            OnRequestComplete();
        }
    }
}
