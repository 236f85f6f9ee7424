/*
 * Displays a stack of stamp pieces that flies to a target and dissolves away. Each instance clones
 * its image material in Awake so the dissolve value can be animated per item, and destroys that
 * clone in OnDestroy. Call init to set the count, optionally animateScaleUp to fade the label and
 * double the size, then animateToTarget, which destroys the object once the dissolve ends.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StampPieceDisplayItem : MonoBehaviour
{
    [SerializeField] RectTransform _rect;
    [SerializeField] RectTransform _targetRect;
    [SerializeField] TMP_Text _amountText;
    [SerializeField] Image _image;

    int _pieces;

    public RectTransform rect { get { return _rect; } }

    void Awake(){
        _image.material = new Material(_image.material);	// Clone a custom material per instance
        // Starts fully undissolved.
        _image.material.SetFloat("_DissolveAmount", 0);
    }
    void OnDestroy(){
        Destroy(_image.material);
    }
    public void init(int pieces){
        _pieces = pieces;
        // Restores full label opacity, which animateScaleUp fades to zero.
        _amountText.color = new Color(_amountText.color.r, _amountText.color.g, _amountText.color.b, 1);
        bindUI();
    }
    void bindUI(){
        _amountText.text = string.Format("<sub><size=+30>x</size></sub>{0}", _pieces);
    }
    public void animateScaleUp(){
        LeanTween.textAlpha(_amountText.GetComponent<RectTransform>(), 0, 0.25f);
        LeanTween.ScaleTo(gameObject, Vector3.one * 2, 0.5f, 0f).setEase(LeanTweenType.easeOutQuad);
    }
    public void animateToTarget(float delay = 0.0f, System.Action onComplete = null)
    {
        // Scale, move and a four-turn spin all start 0.75 s plus delay in and last 0.5 s;
        // onComplete fires when the spin ends, e.g. delay 0.5 starts the flight at 1.25 s and
        // calls back at 1.75 s.
        LeanTween.ScaleTo(gameObject, Vector3.one, 0.5f, 0f).setEase(LeanTweenType.easeOutQuad).setDelay(0.75f + delay).setOnStart(()=>{ 
                SoundManager.instance.playSound(SoundManager.Sound.POWERUP_STAMP); 
            });
        LeanTween.MoveTo(gameObject, _targetRect.position, 0.5f, 0f).setEase(LeanTweenType.easeOutQuad).setDelay(0.75f + delay);
        LeanTween.RotateAdd(gameObject, new Vector3(0, 0, 360 * 4), 0.5f, 0f).setEase(LeanTweenType.easeOutQuad).setDelay(0.75f + delay).setOnComplete(()=>{
            if (onComplete != null) onComplete();
        });
        // The dissolve begins exactly when the flight ends (1.25 s plus delay), runs 2 s, then
        // destroys the object, which lets OnDestroy free the cloned material.
        LeanTween.ValueTo(gameObject, 0f, 1f, 2, 0f).setDelay(1.25f + delay).setEase(LeanTweenType.easeOutQuad).setOnUpdate((float value) => {
            _image.material.SetFloat("_DissolveAmount", value);
        }).setOnComplete(()=>{ Destroy(gameObject); });
    }
}
