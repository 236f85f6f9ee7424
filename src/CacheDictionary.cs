/*
 * A string-keyed map of cache entries that Unity can serialize. Each entry records a file name, an
 * MD5 string and a file size.
 */
using System;
using UnityEngine;
using RotaryHeart.Lib.SerializableDictionary;

[Serializable]
public class CacheDictionary : SerializableDictionaryBase<string, CacheItem>
{
}

[Serializable]
public class CacheItem
{
    [SerializeField]
    private string _fileName;
    [SerializeField]
    private string _md5 = string.Empty;
    [SerializeField]
    private int _fileSize;

    public string fileName
    {
        get { return _fileName; }
        set { _fileName = value; }
    }

    public string md5
    {
        get { return _md5; }
        set { _md5 = value; }
    }

    public int fileSize
    {
        get { return _fileSize; }
        set { _fileSize = value; }
    }
}
