/*
 * Shows one completed stamp: init fills the avatar, stamp sprite, material and amount label, and
 * onClick replays an elastic pop from 70% scale back to full size.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StampCompleteItem : MonoBehaviour
{
    [SerializeField] Image          _image;
    [SerializeField] AsyncAvatarImage _asyncAvatarImage;
    [SerializeField] TMP_Text _amountText;

    int _scaleTweenId;

    public void init(int avatarIndex, int amount, Sprite stampSprite, Material stampMaterial)
    {
        _asyncAvatarImage.Execute(avatarIndex);
		_image.sprite = stampSprite;
        _image.material = stampMaterial;
        _amountText.text = string.Format("<size=-30>x</size>{0}", amount);
    }

    public void onClick(){
        // Stopping the stored tween first keeps rapid repeated clicks from stacking scale
        // animations on the same object.
        LeanTween.Stop(_scaleTweenId);
        transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
        _scaleTweenId = LeanTween.ScaleTo(gameObject, Vector3.one, 0.75f, 0f).setEase(LeanTweenType.easeOutElastic).uniqueId;
    }
}
