/*
 * Serializable dictionary from int keys to AvatarGroup values, adding no behaviour of its own.
 */
using System;
using RotaryHeart.Lib.SerializableDictionary;

[Serializable]
public class AvatarGroupDictionary : SerializableDictionaryBase<int, AvatarGroup>
{
}
