/*
 * Serializable dictionary from int keys to daub download records, using RotaryHeart's base.
 */
using System;
using com.absolute.system;

[Serializable]
public class DownloadedDaubDictionary : RotaryHeart.Lib.SerializableDictionary.SerializableDictionaryBase<int, DownloadableDaubContext> { }
