/*
 * Describes a store product: display name, type, images, store ids, price and old price, a tag
 * with its colour, the currencies it grants, a real-money flag, a conversion cost and store
 * visibility. The extension turns a tag into the label shown for it. getTotalAmountByType sums the
 * granted amounts of one currency type.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public static class IAPContextExtensions {
    /// <summary>
    /// NONE, and any value without a case, yields an empty string. The line break splits each
    /// two-word label onto two lines.
    /// </summary>
    public static string getDisplayString(this IAPContext.IAPTags tag) {
        string returnVal = string.Empty;
        switch (tag) {
            case IAPContext.IAPTags.BESTVALUE:
                returnVal = "Best\nValue!";
                break;
            case IAPContext.IAPTags.LIMITED_EDITION:
                returnVal = "Limited\nEdition";
                break;
            case IAPContext.IAPTags.POPULAR:
                returnVal = "Most\nPopular";
                break;
            case IAPContext.IAPTags.SALE:
                returnVal = "Sale";
                break;
        }
        return returnVal;
    }
}

[Serializable]
public class IAPContext {

    public enum IAPTags {
        NONE,
        POPULAR,
        BESTVALUE,
        SALE,
        LIMITED_EDITION,
    }

    [SerializeField] private string _showName;
    [SerializeField] private CurrencyContext.CurrencyType _iaptype;
    [SerializeField] private string _icon;
    [SerializeField] private string _productImage;
    [SerializeField] private string _sku;
    [SerializeField] private string _amazonSku;
    [SerializeField] private float _cost;
	[SerializeField] private float _oldPrice;
    [SerializeField] private IAPTags _iaptag;
    [SerializeField] private Color _tagColor;
    /// <summary>
    /// Starts as an empty list, so getTotalAmountByType returns 0 until entries exist.
    /// </summary>
    [SerializeField] private List<CurrencyContext> _currencies = new List<CurrencyContext>();
    [SerializeField] private bool _costsRealMoney;
    [SerializeField] private CurrencyContext _conversionCost;
    /// <summary>
    /// A new instance starts visible in the store.
    /// </summary>
    [SerializeField] private bool _showInStore = true;

    public string showName {
        get { return _showName; }
    }

    public CurrencyContext.CurrencyType iaptype {
        get { return _iaptype; }
    }

    public string icon {
        get { return _icon; }
    }

    public string productImage {
        get { return _productImage; }
    }

    public string sku {
        get { return _sku; }
    }

    public string amazonSku {
        get { return _amazonSku; }
    }

    public float cost {
        get { return _cost; }
    }

	public float oldPrice {
		get { return _oldPrice; }
	}

    public IAPTags iaptag {
        get { return _iaptag; }
    }

    public Color tagColor
    {
        get { return _tagColor; }
    }

    public List<CurrencyContext> currencies {
        get { return _currencies; }
    }

    public bool costsRealMoney {
        get { return _costsRealMoney; }
    }

    public CurrencyContext conversionCost {
        get { return _conversionCost; }
    }

    public bool showInStore {
        get { return _showInStore; }
    }

    public int getTotalAmountByType(CurrencyContext.CurrencyType type) {
        int returnVal = 0;
        for (int x = 0; x < _currencies.Count; x++) {
            // Adds every entry of the requested type. Example: COINS 100, KEYS 2 and COINS 50 give
            // 150 for COINS and 2 for KEYS.
            if (_currencies[x].type == type) returnVal += _currencies[x].denomination;
        }

        return returnVal;
    }
}
