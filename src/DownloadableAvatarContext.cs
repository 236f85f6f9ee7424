/*
 * Download record for an avatar. Its cache file name is Avatar plus the avatar id, such as
 * Avatar7, and downloaded asks CacheManager on each read.
 */
using System;
using UnityEngine;

[Serializable]
public class DownloadableAvatarContext : DownloadableContext {
    private const string FILE_PREFIX = "Avatar";
    [SerializeField] private AvatarContext _avatarContext;

    public AvatarContext avatarContext {
        get { return _avatarContext; }
    }

    public string fileName {
        get { return string.Format("{0}{1}", FILE_PREFIX, _avatarContext.id); }
    }

    public bool downloaded {
        get { return CacheManager.instance.hasFile(fileName); }
    }
}
