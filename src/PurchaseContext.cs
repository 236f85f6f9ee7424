/*
 * Builds a serialized record of one in-app purchase from an IAPContext, using either the store
 * transaction ID or a fixed test order number; all fields are read-only after construction.
 */
using System;
using UnityEngine.Purchasing;

[System.Serializable]
public class PurchaseContext
{
    [UnityEngine.SerializeField]
    private string order_number;
    [UnityEngine.SerializeField]
    private string purchased;
    [UnityEngine.SerializeField]
    private int qty;
    [UnityEngine.SerializeField]
    private float cost;
    [UnityEngine.SerializeField]
    private bool hacked = false;

    public PurchaseContext(IAPContext iapContext, Product product)
    {
        order_number = product.transactionID;
        // Quantity is the IAP's total for its own currency type, and DAUBS purchases get one more,
        // so a pack totalling 10 daubs records 11.
        qty = iapContext.getTotalAmountByType(iapContext.iaptype);
        if (iapContext.iaptype == CurrencyContext.CurrencyType.DAUBS)
        {
            qty += 1;
        }
        purchased = iapContext.sku;
        cost = iapContext.cost;
    }
    public PurchaseContext(IAPContext iapContext)
    {
        // Used when there is no store Product, so every record built this way shares the same
        // order number.
        order_number = "TEST_ORDER";
        qty = iapContext.getTotalAmountByType(iapContext.iaptype);
        if (iapContext.iaptype == CurrencyContext.CurrencyType.DAUBS)
        {
            qty += 1;
        }
        purchased = iapContext.sku;
        cost = iapContext.cost;
    }
    public string Order_number
    {
        get
        {
            return order_number;
        }
    }

    public string Purchased
    {
        get
        {
            return purchased;
        }
    }

    public int Qty
    {
        get
        {
            return qty;
        }
    }

    public float Cost
    {
        get
        {
            return cost;
        }
    }

    public bool Hacked
    {
        get
        {
            return hacked;
        }
    }
}
