/*
 * Serializable dictionary from int keys to avatar download records, using RotaryHeart's base.
 */
using System;
using com.absolute.system;

[Serializable]
public class DownloadedAvatarDictionary : RotaryHeart.Lib.SerializableDictionary.SerializableDictionaryBase<int, DownloadableAvatarContext> {

}
