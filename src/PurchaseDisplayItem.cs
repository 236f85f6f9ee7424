/*
 * One purchasable bundle in a store list. init stores the IAP context and fills the labels, a
 * click starts the purchase, and on success the bundle's currencies are credited and a particle
 * burst plays. init must run before onClick, because both paths read the stored context.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using com.absolute.data;

public class PurchaseDisplayItem : MonoBehaviour
{
    [SerializeField]
    private Image specialTag;

    [SerializeField]
    private TMP_Text amountText;

    [SerializeField]
    private TMP_Text costText;

    [SerializeField]
    private TMP_Text discountText;

    [SerializeField]
    private TMP_Text tagText;

    private IAPContext _iapContext;

    private GameObject plosion;

    public void init (IAPContext iap)
    {
        _iapContext = iap;

        bindUI ();
    }

    public void onClick ()
    {
        SoundManager.instance.playSound (SoundManager.Sound.CLICK3);
        IAPManager.instance.initiatePurchase (_iapContext, (context) => {
            onSuccess ();
        }, (context) => {
            Utils.log ("PURCHASE FAILED!");
        });
    }

    private void onSuccess ()
    {
        // All three currency totals are added whatever the bundle's main type is.
        UserInfo.instance.Coins += _iapContext.getTotalAmountByType (CurrencyContext.CurrencyType.COINS);
        UserInfo.instance.Tickets += _iapContext.getTotalAmountByType (CurrencyContext.CurrencyType.TICKETS);
        UserInfo.instance.SpinTokens += _iapContext.getTotalAmountByType (CurrencyContext.CurrencyType.SPIN_TOKENS);

        SoundManager.instance.playSound (SoundManager.Sound.GAIN_SOMETHING);

        // The particle count is the main-type total divided by 500 for coins or 10 otherwise,
        // clamped to 10..80. For example, 20,000 coins gives 40, and 200 coins gives 0, which the
        // clamp raises to 10.
        int plosionDivider = (_iapContext.iaptype == CurrencyContext.CurrencyType.COINS) ? 500 : 10;

        // The burst from an earlier purchase is removed before a new one is made, so each purchase
        // replaces the previous effect.
        if (plosion != null)
        {
            Destroy (plosion);
        }

        if (_iapContext.iaptype == CurrencyContext.CurrencyType.COINS)
        {
            plosion = Instantiate (Resources.Load ("Plosions/Coinplosion"), gameObject.transform) as GameObject;
        }

        if (_iapContext.iaptype == CurrencyContext.CurrencyType.TICKETS)
        {
            plosion = Instantiate (Resources.Load ("Plosions/Ticketplosion"), gameObject.transform) as GameObject;
        }

        if (plosion != null)
        {
            plosion.GetComponent<ParticleSystem>().Emit(Mathf.Clamp(_iapContext.getTotalAmountByType(_iapContext.iaptype) / plosionDivider, 10 , 80));
        }
    }

    private void bindUI ()
    {
        if (amountText != null)
        {
            // Shows the total for the bundle's own type, with thousands separators and no
            // decimals.
            amountText.text = _iapContext.getTotalAmountByType (_iapContext.iaptype).ToString ("n0");
        }

        if (costText != null)
        {
            costText.text = string.Format ("${0}", _iapContext.cost.ToString ("n2"));
        }

        // A non-zero old price marks a discount. The old price shows no decimals, while the cost
        // above shows two.
        if (!Utils.AboutEqual(_iapContext.oldPrice, 0f))
        {
            if (discountText != null)
            {
                discountText.text = string.Format ("${0}", _iapContext.oldPrice.ToString ("n0"));
                discountText.gameObject.SetActive (true);
            }
        }

        // The badge takes the bundle's tag color and appears only when a tag is set and tagText is
        // assigned.
        if (_iapContext.iaptag != IAPContext.IAPTags.NONE)
        {
            if (tagText != null)
            {
                specialTag.color = _iapContext.tagColor;
                tagText.text = _iapContext.iaptag.getDisplayString ();
                specialTag.gameObject.SetActive (true);
            }
        }
    }
}
