/*
 * Drives one slice of the daily spin wheel, showing the reward icon, the amount text and a
 * background color or material for a DailySpinSliceContext. init must run first, since setAmount
 * and animateAmount read the stored slice context. init takes the icon from the wheel's
 * rewardSprites by reward type ordinal, then chooses the background from the wheel's state and
 * whether the slice is a jackpot. animateAmount shows a multiplied amount with a scale pulse, and
 * showContent scales the icon and text in or out.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DailySpinWheelItem : MonoBehaviour
{
    #region Serialize Fields

    [SerializeField]
    DailySpinWheel _spinWheel;

    #endregion

    #region Private Variables

    DailySpinSliceContext _sliceContext;

    #endregion

    #region Public Serialize Variables

    [SerializeField]
    TMP_Text amountText;

    [SerializeField]
    Image _image;

    [SerializeField]
    Color32 _powerColor;

    [SerializeField]
    Image _iconImage;

    #endregion

    #region Public Getters

    public DailySpinSliceContext sliceContext
    {
        get
        {
            return _sliceContext;
        }
    }

    public Image image
    {
        get
        {
            return _image;
        }
    }

    #endregion

    #region Public functions

    public void init( DailySpinSliceContext sliceContext )
    {
        _sliceContext = sliceContext;

        // The reward type ordinal indexes the wheel's sprite array, so both must share the same
        // order.
        _iconImage.sprite = _spinWheel.rewardSprites[ ( int )_sliceContext.rewardType ];

        // color and amount
        setAmount( sliceContext.amount );
        
        if( _spinWheel.state == DailySpinWheel.WheelState.NORMAL )
        {
            if( sliceContext.isJackpotSlice )
            {
                _image.material = _spinWheel.jackpotMaterial;
                _image.color = Color.white;
            }
            else
            {
                // Clears any jackpot material so the plain reward color shows.
                _image.material = null;
                _image.color = _spinWheel.spinRewardColors[ ( int )_sliceContext.rewardType ];
            }
        }
        else
        {
            if( sliceContext.isJackpotSlice )
            {
                _image.material = _spinWheel.jackpotMaterial;
                _image.color = Color.white;
            }
            else
            {
                // Only the color changes here, so whatever material the image already had stays.
                _image.color = _powerColor;
            }
        }
    }

    public void animateAmount( int amount, int multiplier )
    {
        setAmount( amount * multiplier );

        // Stopping the named tweens and resetting the scale keeps rapid repeat calls from stacking
        // pulses.
        LeanTween.StopByName( amountText.gameObject, "scaleTween" );
        LeanTween.StopByName( amountText.gameObject, "scaleTweenBack" );
        amountText.transform.localScale = Vector3.one;

        // Peak scale is 1 + multiplier / 10, for example 1.3 for a multiplier of 3; the text then
        // eases back to 1 over another 0.5 seconds.
        LeanTween.ScaleTo( amountText.gameObject, Vector3.one * ( 1f + ( multiplier / 10f ) ), 0.5f, 0f ).setOnComplete( delegate ( )
        {
            LeanTween.ScaleTo( amountText.gameObject, Vector3.one, 0.5f, 0f ).setEase( LeanTweenType.easeOutSine ).setName( "scaleTweenBack" );
        } ).setEase( LeanTweenType.easeOutElastic ).setName( "scaleTween" );
    }

    public void setAmount( int amount )
    {
        // Reward types not listed here leave the text unchanged.
        switch( _sliceContext.rewardType )
        {
            case DailySpinWheel.DailySpinRewardType.COINS:
            case DailySpinWheel.DailySpinRewardType.TICKETS:
            case DailySpinWheel.DailySpinRewardType.KEYS:
            case DailySpinWheel.DailySpinRewardType.POWERUPS:
                // Counts use group separators; for example, 12500 shows as 12,500 under en-US
                // culture.
                amountText.text = amount.ToString( "n0" );
                break;

            case DailySpinWheel.DailySpinRewardType.FAST_COLLECT:
            case DailySpinWheel.DailySpinRewardType.AUTO_DAUB:
            case DailySpinWheel.DailySpinRewardType.DOUBLE_XP:
            case DailySpinWheel.DailySpinRewardType.UNLIMITED_POWERUPS:
                // Duration rewards are in minutes: 45 shows as "45 Min", 120 as a whole number of
                // hours, and 90 as a one-decimal value from Utils.Floor.
                if( amount >= 60 )
                {
                    float hours = amount / 60f;

                    if( ( amount % 60 ) == 0 )
                    {
                        amountText.text = string.Format( "{0:F0} {1}", hours, Utils.pluralize( "Hr", ( int )hours, false ) );
                    }
                    else
                    {
                        double roundedHours = Utils.Floor( hours, 1 );
                        // The plural count uses the truncated whole hours, so 1.5 counts as 1.
                        amountText.text = string.Format( "{0:0.0} {1}", roundedHours, Utils.pluralize( "Hr", ( int )roundedHours, false ) );
                    }
                }
                else
                {
                    amountText.text = string.Format( "{0} Min", amount );
                }
                break;
        }
    }

    public void showContent( bool shouldShow, bool instant = false )
    {
        float scale = shouldShow ? 1f : 0f;

        if( instant )
        {
            _iconImage.transform.localScale = Vector3.one * scale;
            amountText.transform.localScale = Vector3.one * scale;
        }
        else
        {
            // Showing uses a 1.5 second elastic ease; hiding uses a 0.5 second ease-in-back.
            LeanTweenType tweenType = shouldShow ? LeanTweenType.easeOutElastic : LeanTweenType.easeInBack;

            float time = shouldShow ? 1.5f : 0.5f;

            LeanTween.ScaleTo( _iconImage.gameObject, Vector3.one * scale, time, 0f ).setEase( tweenType );
            LeanTween.ScaleTo( amountText.gameObject, Vector3.one * scale, time, 0f ).setEase( tweenType );
        }
    }

    #endregion
}
