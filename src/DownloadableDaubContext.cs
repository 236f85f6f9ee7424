/*
 * Download record for a daub. Its cache file name is Daub plus the daub id, such as Daub3, and
 * downloaded asks CacheManager on each read.
 */
using System;
using UnityEngine;

[Serializable]
public class DownloadableDaubContext : DownloadableContext {
    private const string FILE_PREFIX = "Daub";

    [SerializeField] private DaubContext _daubContext;

    public DaubContext daubContext
    {
        get { return _daubContext; }
    }

    public string fileName {
        get { return string.Format("{0}{1}", FILE_PREFIX, _daubContext.id); }
    }

    public bool downloaded {
        get { return CacheManager.instance.hasFile(fileName); }
    }
}
