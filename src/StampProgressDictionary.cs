/*
 * Non-generic serializable dictionary mapping int keys to StampProgressContext entries.
 */
using System;
using RotaryHeart.Lib.SerializableDictionary;

[Serializable]
public class StampProgressDictionary : SerializableDictionaryBase<int, StampProgressContext> {
}
