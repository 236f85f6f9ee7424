/*
 * Base for the objects a special cell spawns: Init writes the cell's number into its own text, and
 * each subclass supplies the set-up animation and the reaction when the cell is daubed.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public abstract class BingoSquareBase : MonoBehaviour
{
    [SerializeField] protected Image _backgroundIcon;
    [SerializeField] protected GameObject _particleEffects;
    [SerializeField] protected TMP_Text _numberText;
    [SerializeField] protected Image _foregroundIcon;

    public TMP_Text NumberText => _numberText;

    public virtual void Init(int number_)
    {
        _numberText.text = number_.ToString();
    }

    public abstract void AnimateSetSquare(float delay_, bool instant_ = false);
    public abstract void HandleSelectSquare(BingoSquare square_);
}
