/*
 * Message payload carrying a checksum string and a list of downloadable daubs.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class DaubsMessageResponse : MessageResponse {
    public string md5 = string.Empty;
    public List<DownloadableDaubContext> daubs = new List<DownloadableDaubContext>();
}
