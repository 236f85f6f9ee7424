/*
 * Serializable response payload with an md5 string and a list of downloadable avatar contexts,
 * both non-null by default.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AvatarsMessageResponse : MessageResponse
{
    public string md5 = string.Empty;
    public List< DownloadableAvatarContext > avatars = new List< DownloadableAvatarContext >();
}
