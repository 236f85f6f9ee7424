/*
 * Shows the stamp pieces earned. initStamps stores the context, writes the total, and schedules
 * the intro clip and sound at the delay, with the label fading in 0.2 seconds later. updateStamps
 * runs on enable and through the helper. It picks the next row with a nonzero count after the last
 * one shown, wrapping back to the first such row, then shows that row's count and sets the row on
 * the stamp images' material. Rows above 4 use the epic material and shine colours.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SummaryStampDisplay : SummaryDisplayItem
{
    private const string STAMP_ANIM = "Results_Stamp_Intro";
    
    [SerializeField] private Animator _animator;
    [SerializeField] private GameObject _subAmountContainer;
    [SerializeField] private TMP_Text _amountText;
    [SerializeField] private TMP_Text _subAmountText;

    [SerializeField] private Material _stampMaterial;
    [SerializeField] private Material _stampEpicMaterial;
    [SerializeField] private List<Color> _epicShineColors = new List<Color>();
    [SerializeField] private List<Image> _stampImages;

    private StampEarningsContext _context;
    private int _lastIndex = -1;

    /// <summary>
    /// Copies the assigned materials so the SetColor and SetInt calls below change only this
    /// instance. OnDestroy frees the copies.
    /// </summary>
    private void Awake() {
        _stampMaterial = new Material(_stampMaterial);
        _stampEpicMaterial = new Material(_stampEpicMaterial);
    }

    private void OnDestroy() {
        Destroy(_stampMaterial);
        Destroy(_stampEpicMaterial);
    }

    private void OnEnable() {
        updateStamps();
        // The reset runs after the update, so the next update scans again from the first row.
        _lastIndex = -1;
    }

    public override void initStamps(StampEarningsContext context, float delay = 0f)
    {
        _context = context;
        int total = _context.totalStamps;
        
        if (_amountText != null)
        {
            _amountText.text = $"{total.ToString("n0")} Stamp {Utils.pluralize("Piece", total)}";
        }
        
        animateStamp(delay);
        
        animateAmount(delay + 0.2f);
    }
    
    private void animateAmount(float delay = 0f)
    {
        if (_amountText == null)
        {
            return;
        }
        
        LeanTween.FadeTo(_amountText.gameObject, 1f, 0.5f, delay, true);
    }

    private void animateStamp(float delay = 0f)
    {
        Utils.leanSetTimeout(delay, () =>
        {
            SoundManager.instance.playSound(SoundManager.Sound.STAMP_RESULTS);
        }, gameObject);
        
        if (_animator == null)
        {
            return;
        }
        
        Utils.leanSetTimeout(delay, () =>
        {
            _animator.Play(STAMP_ANIM);
        }, gameObject);
    }

    public void updateStamps()
    {
        List<int> stamps = _context.stamps;
        // firstIndex keeps the first nonzero row, which is used for wrapping when no nonzero row
        // comes after _lastIndex.
        int firstIndex = -1;
        int index = -1;

        for (int i = 0; i < stamps.Count; i++)
        {
            if (stamps[i] > 0 && firstIndex < 0)
            {
                firstIndex = i;
            }
            
            if (stamps[i] > 0 && i > _lastIndex)
            {
                index = i;
                break;
            }
        }
        
        // Example: counts [0,3,0,2] with _lastIndex 1 select row 3. With _lastIndex 3 no row is
        // found, so it wraps to row 1.
        _lastIndex = index < 0 ? firstIndex : index;

        // The fade-out is queued at 3 seconds while the fade-in starts now, so the count stays
        // visible for about three seconds.
        LeanTween.FadeTo(_subAmountContainer, 0f, 0.35f, 3f, true);
        LeanTween.FadeTo(_subAmountContainer, 1f, 0.5f, 0f, true);
        
        if (_subAmountText != null)
        {
            _subAmountText.text = $"{stamps[_lastIndex]}";
        }
        
        if (isEpic(_lastIndex))
        {
            // Epic rows start at index 5, so row 5 uses shine colour 0 and material row 0.
            int epicIndex = _lastIndex - 5;
            for (var i = 0; i < _stampImages.Count; i++) {
                _stampImages[i].material = _stampEpicMaterial;
                _stampImages[i].material.SetColor("_ShineColor", _epicShineColors[epicIndex]);
                _stampImages[i].material.SetInt("_Row", epicIndex);
            }
        } else {
            for (var i = 0; i < _stampImages.Count; i++) {
                _stampImages[i].material = _stampMaterial;
                _stampImages[i].material.SetInt("_Row", _lastIndex);
            }
        }
            
    }
    
    private bool isEpic(int index)
    {
        if (index > 4) {
            return true;
        }

        return false;
    }
}
