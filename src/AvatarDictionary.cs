/*
 * Serializable map from int keys to int values; copyDictionaryFrom adds every entry of another
 * instance into this one with Add.
 */
using System;
using RotaryHeart.Lib.SerializableDictionary;

[Serializable]
public class AvatarDictionary : SerializableDictionaryBase<int, int>
{
    #region Public functions

    public void copyDictionaryFrom( AvatarDictionary copy )
    {
        foreach ( var item in copy )
        {
            Add( item.Key, item.Value );
        }
    }

    #endregion
}
