/*
 * Serializable int-keyed DaubGroup dictionary built on the RotaryHeart serializable dictionary
 * base.
 */
using System;

[Serializable]
public class DaubGroupDictionary : RotaryHeart.Lib.SerializableDictionary.SerializableDictionaryBase<int, DaubGroup> { }
