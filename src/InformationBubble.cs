/*
 * A tap-to-dismiss bubble that pops in at a world position, shows its message for _secondsToShow
 * seconds and fades out. A static reference keeps only one bubble open at a time, hiding the
 * previous one.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class InformationBubble : MonoBehaviour
{
    [SerializeField] private RectTransform _rectTransform;
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private TMP_Text notifText;

    [SerializeField] private float _secondsToShow = 3f;

    private Coroutine _timer;

    private Vector3 _lastPos;

    private static InformationBubble currentNotif = null;

    public void show(string message = "", Vector3? worldPos = null)
    {
        if (currentNotif != null && currentNotif != this)
        {
            currentNotif.hide();
        }

        // Moving to a new spot restarts the pop from zero scale; reopening at the same spot scales
        // up from the current size.
        if (worldPos != null && _lastPos != worldPos.Value)
        {
            _rectTransform.localScale = Vector3.zero;
        }

        currentNotif = this;

        if (_timer != null)
        {
            StopCoroutine(_timer);
        }

        _canvasGroup.blocksRaycasts = true;
        // A pending hide's fade would end after this show and shrink the bubble away.
        LeanTween.Stop(_canvasGroup.gameObject);

        if (worldPos != null)
        {
            _rectTransform.position = worldPos.Value;
            _lastPos = worldPos.Value;
        }

        // An empty message keeps the previous text.
        if (!string.IsNullOrEmpty(message))
        {
            notifText.text = message;
        }

        LeanTween.ScaleTo(gameObject, Vector3.one, 0.25f, 0f).setEase(LeanTweenType.easeOutBack);
        LeanTween.alphaCanvas(_canvasGroup, 1f, 0.25f);
        _timer = StartCoroutine(hideNotif());
    }

    public void OnClick()
    {
        hide();
    }

    public void hide(bool instant = false)
    {
        // A null timer means the bubble is already hidden, so repeated hides do nothing.
        if (_timer == null)
            return;

        StopCoroutine(_timer);
        _timer = null;
        _canvasGroup.blocksRaycasts = false;
        // An instant hide still runs the tween, with zero duration; the scale collapses in its
        // completion callback.
        LeanTween.alphaCanvas(_canvasGroup, 0f, instant ? 0f : 0.5f).setOnComplete(() => { transform.localScale = Vector3.zero; });

        currentNotif = null;
    }

    IEnumerator hideNotif()
    {
        yield return new WaitForSeconds(_secondsToShow);
        hide();
    }
}
