/*
 * Serializable version-check response adding version and JSON actions, a content config, and an
 * md5 string that defaults to empty.
 */
using System;

[Serializable]
public class VersionCheckMessageResponse : MessageResponse {
    public VersionCheckAction versionAction;
    public JsonVersionCheckAction jsonAction;
    public ContentMessageResponse json_config;
    public string md5 = string.Empty;
}
