/*
 * Message payload that delivers content: a checksum string, lobby visuals and text, a promo, a
 * banner, and lists of downloadable locations, daubs and avatars, each starting empty rather than
 * null.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class ContentMessageResponse : MessageResponse {
    public string md5 = string.Empty;
    public string lobbyParticleUrl = string.Empty;
    public string updateText = string.Empty;
    public PromoContext promo = new PromoContext();
    public LobbyBannerContext lobbyBanner = new LobbyBannerContext();
    public List<DownloadableLocationContext> locations = new List<DownloadableLocationContext>();
    public List<DownloadableDaubContext> daubs = new List<DownloadableDaubContext>();
    public List<DownloadableAvatarContext> avatars = new List<DownloadableAvatarContext>();
}
