/*
 * Pairs a currency type with an amount. Both are set only by the constructor and are serialized
 * for Unity.
 */
using System;
using UnityEngine;

[Serializable]
public class CurrencyContext {

    /// <summary>
    /// NONE is 0 and the rest follow in order, from COINS as 1 through DAUBS as 6.
    /// </summary>
    public enum CurrencyType : int {
        NONE = 0,
        COINS,
        TICKETS,
        KEYS,
        POWERUPS,
        SPIN_TOKENS,
        DAUBS
    }

    [SerializeField] private CurrencyType _type;
    [SerializeField] private int _denomination;

    public CurrencyContext (CurrencyType currType, int denomAmount ) {
        _type = currType;
        _denomination = denomAmount;

    }

    public CurrencyType type {
        get { return _type; }
    }

    public int denomination {
        get { return _denomination; }
    }
}
