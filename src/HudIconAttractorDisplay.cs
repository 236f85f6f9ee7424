/*
 * Pulses _icon when particles hit this object: it grows to 1.3 in 0.25 s, shrinks back over 1.3 s
 * after a 1 s wait, and further hits are ignored until that finishes.
 */
using UnityEngine;

public class HudIconAttractorDisplay : MonoBehaviour 
{
    [SerializeField] private GameObject _icon = null;

    private bool _iconScaled = false;

    private void OnParticleCollision(GameObject obj_)
    {
        if (_icon != null && _iconScaled == false)
        {
            _iconScaled = true;

            LeanTween.ScaleTo(_icon, Vector3.one * 1.3f, 0.25f, 0f);
            LeanTween.ScaleTo(_icon, Vector3.one, 1.3f, 1f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() =>
            {
                _iconScaled = false;
            });
        }
    }
}
