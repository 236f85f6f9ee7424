/*
 * Shows a canvas-group notification by scaling and fading it in over _time, keeps it up for
 * _showSeconds with a coroutine, then scales and fades it out. A non-null _timer marks it as
 * showing.
 */
using System.Collections;
using UnityEngine;

public class Notif : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup = null;
    private Coroutine _timer = null;
    [SerializeField] private float _time = 0.15f;
    [SerializeField] private float _showSeconds = 3;

    public void show()
    {
        // A repeated show cancels the pending countdown, so the full _showSeconds start again.
        if (_timer != null)
        {
            StopCoroutine(_timer);
        }
        _canvasGroup.blocksRaycasts = true;
        LeanTween.ScaleTo(gameObject, Vector3.one, _time, 0f);
        LeanTween.ValueTo(gameObject, 0f, 1f, _time, 0f).setOnUpdate((float value)=>
        {
            _canvasGroup.alpha = value;
        });

        _timer = StartCoroutine(hideNotif());
    }

    public void hide()
    {
        // Already hidden or never shown, so there is nothing to stop or animate.
        if (_timer == null)
        {
            return;
        }
        StopCoroutine(_timer);
        _timer = null;
        _canvasGroup.blocksRaycasts = false;
        LeanTween.ScaleTo(gameObject, Vector3.zero, _time, 0f);
        LeanTween.ValueTo(gameObject, 1f, 0f, _time, 0f).setOnUpdate((float value) =>
        {
            _canvasGroup.alpha = value;
        });
    }

    private IEnumerator hideNotif()
    {
        yield return new WaitForSeconds(_showSeconds);
        hide();
    }
}
