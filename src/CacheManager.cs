/*
 * Caches downloaded images and level, daub and avatar data as files under the app's persistent
 * "Cache" folder, indexed by _items (a CacheItem per file name holding md5 and size) which is
 * written as JSON to cache.mem beside that folder. Awake sets the static instance and loads the
 * index, so other code should not call in before it runs. Image getters look in the index and the
 * in-memory texture dictionary first, and otherwise download, write through saveData, reload with
 * getTexture and pass the result through tryFixBrokenTexture. Download methods skip the request
 * when the context md5 equals the indexed md5. Every saveData and deleteData call rewrites
 * cache.mem.
 */
using System.IO;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;
using SimpleDiskUtils;

public class CacheManager : MonoBehaviour {

  #region CONSTANTS

  private const string CACHE_DIRECTORY = "Cache";
  private const string CACHE_FILE_NAME = "cache.mem";
  private const string LOBBY_PARTICLE_FILENAME = "LobbyParticle";
  private const string LOBBY_BANNER_FILENAME = "LobbyBanner";
  public const string PROMO_FILENAME = "Promo";
  private const int BROKEN_FILE_BYTE_ARRAY_SIZE = 192;
  private const int LEVEL_DOWNLOAD_TIMEOUT_MINUTES = 10;
  public const int MINIMUM_AVAILABLE_STORAGE_MEGABYTES = 50;

  #endregion // CONSTANTS

  #region STATIC VARIABLES
  
  private static CacheManager _instance;

  #endregion // STATIC VARIABLES

  #region UNITY INSPECTOR VARIABLES
  
  /// <summary>
  /// File index keyed by file name; it is the only part of this component that JsonUtility writes
  /// to and reads from cache.mem.
  /// </summary>
  [SerializeField] private CacheDictionary _items = new CacheDictionary();

  #endregion // UNITY INSPECTOR VARIABLES

  #region CLASS PROPERTIES

  public static CacheManager instance {
    get { return _instance; }
  }

  public string cacheDirectoryPath {
    get { return Path.Combine(Application.persistentDataPath, CACHE_DIRECTORY); }
  }

  public string cachePath {
    get { return Path.Combine(Application.persistentDataPath, CACHE_FILE_NAME); }
  }

  /// <summary>
  /// Once a check fails the result stays false without querying the disk again until
  /// OnApplicationPause resets it on resume.
  /// </summary>
  public bool hasMinimumRequiredDiskSpace {
    get {
      if (!_hasMinimumRequiredDiskSpace) {
        return false;
      }

      _hasMinimumRequiredDiskSpace = this.currentDiskSpaceMegabytes >= MINIMUM_AVAILABLE_STORAGE_MEGABYTES;
      return _hasMinimumRequiredDiskSpace;
    }
  }

  public int currentDiskSpaceMegabytes {
    get {
      // Starts at the minimum so a failing disk query reports exactly 50, which makes
      // hasMinimumRequiredDiskSpace pass (50 >= 50) rather than block on an error.
      int availableSpace = MINIMUM_AVAILABLE_STORAGE_MEGABYTES;
      try {
        availableSpace = DiskUtils.CheckAvailableSpace(true);
      } catch (System.Exception e) {
        Utils.log("DiskUtils ERROR: " + e.Message);
      }

      return availableSpace;
    }
  }
  #endregion // CLASS PROPERTIES

  #region NON-SERIALIZED VARIABLES

  /// <summary>
  /// Decoded textures keyed by cache file name; entries are only removed through removeTexture or
  /// clear, which also destroy the Texture2D.
  /// </summary>
  private Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();
  private bool _hasMinimumRequiredDiskSpace = true;
  
  #endregion // NON-SERIALIZED VARIABLES

  #region EVENT HANDLERS

  /// <summary>
  /// The last CacheManager to wake becomes the instance, and the index is loaded before any other
  /// script can call the getters.
  /// </summary>
  private void Awake() {
    _instance = this;
    load();
  }

  private void OnApplicationPause(bool paused) {
    if (!paused) {
      // Clears the latched low-space result so the next check queries the disk again after
      // resuming.
      _hasMinimumRequiredDiskSpace = true;
    }
  }

  #endregion // EVENT HANDLERS

  #region CLASS FUNCTIONS

  void save() {
    // Serializes this component's serialized fields, which here means the _items index,
    // overwriting the whole file each time.
    File.WriteAllText(this.cachePath, JsonUtility.ToJson(this));
  }

  public void load() {    
    // The folder is created here because saveData writes into it without checking that it exists.
    if(!Directory.Exists(this.cacheDirectoryPath)) {
      Directory.CreateDirectory(this.cacheDirectoryPath);
    }

    if (File.Exists(this.cachePath)) {
      string data = File.ReadAllText(this.cachePath);
      try {
        // Overwrites _items in place; on a parse error the exception is logged and whatever _items
        // already held is kept.
        JsonUtility.FromJsonOverwrite(data, this);
      } catch (System.Exception e) {
        Utils.log( string.Format("Cache Manager parsing error: {0}", e) );
      }
    }
  }

  public void getPromoTexture(System.Action<Texture2D> onComplete) {
    // With no URL the method returns without ever calling onComplete, so callers cannot rely on
    // the callback firing.
    if(string.IsNullOrEmpty(DownloadManager.instance.downloadContext.promo.url))
      return;

    // A hit needs the file name in the index; getTexture then serves the in-memory copy or decodes
    // the file from disk.
    Texture2D promoTex = getTexture(PROMO_FILENAME);

    if(promoTex != null) {
      onComplete(promoTex);
      return;
    }

    AbsoluteWebServices.instance.getData(
      DownloadManager.instance.downloadContext.promo.url, 
      true,
      (data) => {
        // The file is stored under the download context's content md5, not a per-image hash.
        saveData(data, this.cacheDirectoryPath, PROMO_FILENAME, DownloadManager.instance.downloadContext.contentMd5);

        promoTex = getTexture(PROMO_FILENAME);
        // A texture flagged as broken is deleted from the index and disk and a blank 1x1 texture
        // is handed to onComplete instead.
        promoTex = tryFixBrokenTexture(promoTex, PROMO_FILENAME);

        onComplete(promoTex);
      }
    );
  }

  public void getLobbyBannerTexture(System.Action<Texture2D> onComplete) {
    if(string.IsNullOrEmpty(DownloadManager.instance.downloadContext.lobbyBanner.url))
      return;

    Texture2D bannerTex = getTexture(LOBBY_BANNER_FILENAME);

    if(bannerTex != null) {
      onComplete(bannerTex);
      return;
    }

    AbsoluteWebServices.instance.getData(
      DownloadManager.instance.downloadContext.lobbyBanner.url, 
      true,
      (data) => {
        saveData(data, this.cacheDirectoryPath, LOBBY_BANNER_FILENAME, DownloadManager.instance.downloadContext.contentMd5);

        bannerTex = getTexture(LOBBY_BANNER_FILENAME);
        bannerTex = tryFixBrokenTexture(bannerTex, LOBBY_BANNER_FILENAME);

        onComplete(bannerTex);
      }
    );
  }

  public void getLobbyParticleTexture(System.Action<Texture2D> onComplete) {
    if(string.IsNullOrEmpty(DownloadManager.instance.downloadContext.lobbyParticleURL))
      return;

    Texture2D particleTex = getTexture(LOBBY_PARTICLE_FILENAME);

    if(particleTex != null) {
      onComplete(particleTex);
      return;
    }

    AbsoluteWebServices.instance.getData(
      DownloadManager.instance.downloadContext.lobbyParticleURL, 
      true,
      (data) => {
        saveData(data, this.cacheDirectoryPath, LOBBY_PARTICLE_FILENAME, DownloadManager.instance.downloadContext.contentMd5);

        particleTex = getTexture(LOBBY_PARTICLE_FILENAME);
        particleTex = tryFixBrokenTexture(particleTex, LOBBY_PARTICLE_FILENAME);

        onComplete(particleTex);
      }
    );
  }

  public void getPostcardTexture(DownloadableLocationContext context, System.Action<Texture2D> onComplete) {
    if(string.IsNullOrEmpty(context.locationContext.postcardContext.postcardImageUrl))
      return;

    // File names are built from the location name, e.g. a location named "Beach" gives
    // "Beach_Postcard"; deleteLevel builds the same three suffixes.
    string fileName = string.Format("{0}_Postcard", context.locationContext.name);
    Texture2D postcardTex = getTexture(fileName);

    if(postcardTex != null) {
      onComplete(postcardTex);
      return;
    }

    AbsoluteWebServices.instance.getData(
      context.locationContext.postcardContext.postcardImageUrl, 
      true,
      (data) => {
        saveData(data, this.cacheDirectoryPath, fileName, context.md5);

        postcardTex = getTexture(fileName);
        postcardTex = tryFixBrokenTexture(postcardTex, fileName);

        onComplete(postcardTex);
      }
    );
  }

  public void getLevelTitleTexture(DownloadableLocationContext context, System.Action<Texture2D> onComplete) {

    // Like the other getters, returning here skips onComplete entirely.
    if(!context.hasFrameTitle)
      return;

    string fileName = string.Format("{0}_Title", context.locationContext.name);
    Texture2D titleTex = getTexture(fileName);

    if(titleTex != null) {

      // The sprite is rebuilt only when missing or when the context is flagged as updated;
      // downloadLevel clears that flag once new data arrives.
      if(context.locationContext.frameTitleSprite == null || context.updated) {
        context.locationContext.frameTitleSprite = Utils.spriteFromTexture(titleTex);
      }

      onComplete(titleTex);
      return;
    }

    AbsoluteWebServices.instance.getData(
      context.frameTitleUrl, 
      true,
      (data) => {
        saveData(data, this.cacheDirectoryPath, fileName, context.md5);

        titleTex = getTexture(fileName);
        titleTex = tryFixBrokenTexture(titleTex, fileName);

        if(context.locationContext.frameTitleSprite == null || context.updated) {
          context.locationContext.frameTitleSprite = Utils.spriteFromTexture(titleTex);
        }

        onComplete(titleTex);
      }
    );

  }

  /// <summary>
  /// Unlike the other getters this one has no URL guard and always either serves a cached texture
  /// or starts a request.
  /// </summary>
  public void getLevelPreviewTexture(DownloadableLocationContext context, System.Action<Texture2D> onComplete) {
    string fileName = string.Format("{0}_Preview", context.locationContext.name);
    Texture2D previewTex = getTexture(fileName);

    if(previewTex != null) {

      if(context.locationContext.background == null || context.updated) {
        context.locationContext.background = Utils.spriteFromTexture(previewTex);
      }

      onComplete(previewTex);
      return;
    }

    AbsoluteWebServices.instance.getData(
      context.previewUrl, 
      true,
      (data) => {
        saveData(data, this.cacheDirectoryPath, fileName, context.md5);

        previewTex = getTexture(fileName);
        previewTex = tryFixBrokenTexture(previewTex, fileName);

        if(context.locationContext.background == null || context.updated) {
          context.locationContext.background = Utils.spriteFromTexture(previewTex);
        }

        onComplete(previewTex);
      }
    );
  }

  public void deletePromoTexture() {
    deleteData(this.cacheDirectoryPath, PROMO_FILENAME);
    this.removeTexture(PROMO_FILENAME);
  }

  public void deleteLobbyBannerTexture() {
    deleteData(this.cacheDirectoryPath, LOBBY_BANNER_FILENAME);
    this.removeTexture(LOBBY_BANNER_FILENAME);
  }

  public void deleteLobbyParticleTexture() {
    deleteData(this.cacheDirectoryPath, LOBBY_PARTICLE_FILENAME);
    this.removeTexture(LOBBY_PARTICLE_FILENAME);
  }

  /// <summary>
  /// Only the indexed file is removed; avatar and daub data have no entry in the texture dictionary
  /// to destroy.
  /// </summary>
  public void deleteAvatar(DownloadableAvatarContext context) {
    Utils.log("Deleting avatar");
    deleteData(this.cacheDirectoryPath, context.fileName);
  }

  public void deleteDaub(DownloadableDaubContext context) {
    Utils.log("Deleting daub");
    deleteData(this.cacheDirectoryPath, context.fileName);
  }
  
  /// <summary>
  /// Removes the three image files and their textures, then the level data itself, which is stored
  /// under the bare location name.
  /// </summary>
  public void deleteLevel(DownloadableLocationContext context) {
    string previewFileName = string.Format("{0}_Preview", context.locationContext.name);
    string titleFileName = string.Format("{0}_Title", context.locationContext.name);
    string postcardFileName = string.Format("{0}_Postcard", context.locationContext.name);    
    deleteData(this.cacheDirectoryPath, previewFileName);
    deleteData(this.cacheDirectoryPath, titleFileName);
    deleteData(this.cacheDirectoryPath, postcardFileName);
    this.removeTexture(previewFileName);
    this.removeTexture(titleFileName);
    this.removeTexture(postcardFileName);

    deleteData(this.cacheDirectoryPath, context.locationContext.name);
  }

  /// <summary>
  /// Returns null when the indexed md5 already matches, so callers must handle a null request as
  /// "up to date".
  /// </summary>
  public HTTPRequest downloadLevel(DownloadableLocationContext context, System.Action onComplete = null) {
    string fileName = context.locationContext.name;
    CacheItem cacheItem = null;

    if(_items.ContainsKey(fileName)) {
      cacheItem = _items[fileName];
      //no need to download anything, data is up to date
      if(context.md5 == cacheItem.md5) {
        return null;
      }
    } else {
      cacheItem = new CacheItem();
      cacheItem.fileName = fileName;
      cacheItem.md5 = context.md5;
    }

    HTTPRequest request = AbsoluteWebServices.instance.getData(
      context.url,
      false,
      (data) => {
        // Clearing updated is saved with the download context before the new data is written to
        // the cache.
        context.updated = false;

        DownloadManager.instance.downloadContext.save();
        saveData(data, this.cacheDirectoryPath, fileName, context.md5);

        if(onComplete != null) onComplete();
      },
      (code, error) => {
        // Failures are reported to the user directly here; no error callback is offered to the
        // caller.
        Error.showMessage("UH OH!", string.Format(@"
<b><size=+30>Looks like there was an issue downloading <color=yellow>{0}</color>.. ):</size></b>

<color=yellow>Please make sure you're connected to the internet and try again!</color>", context.locationContext.name));
        Utils.log("Error downloading location. " + error);
      }
    );
    // The timeout is set on the returned request after getData has created it, allowing up to 10
    // minutes.
    request.Timeout = new System.TimeSpan(0, LEVEL_DOWNLOAD_TIMEOUT_MINUTES, 0);

    return request;
  }

  public HTTPRequest downloadDaub(DownloadableDaubContext context, System.Action onComplete = null, System.Action onError = null) {
    string fileName = context.fileName;
    CacheItem cacheItem = null;

    if(_items.ContainsKey(fileName)) {
      cacheItem = _items[fileName];
      //no need to download anything, data is up to date
      if(context.md5 == cacheItem.md5) {
        return null;
      }
    } else {
      cacheItem = new CacheItem();
      cacheItem.fileName = fileName;
      cacheItem.md5 = context.md5;
    }

    // Marks the daub as in flight; both the success and the error handler reset it and save the
    // download context.
    context.downloading = true;

    HTTPRequest request = AbsoluteWebServices.instance.getData(
      context.url,
      true,
      (data) => {
        context.downloading = false;

        DownloadManager.instance.downloadContext.save();
        saveData(data, this.cacheDirectoryPath, fileName, context.md5);

        if(onComplete != null) onComplete();
      },
      (code, error) => {
        context.downloading = false;

        DownloadManager.instance.downloadContext.save();

        if(onError != null) onError();
      }
    );

    return request;
  }

  public HTTPRequest downloadAvatar(DownloadableAvatarContext context, System.Action onComplete = null, System.Action onError = null) {
    string fileName = context.fileName;
    CacheItem cacheItem = null;

    if(_items.ContainsKey(fileName)) {
      cacheItem = _items[fileName];
      //no need to download anything, data is up to date
      if(context.md5 == cacheItem.md5) {
        return null;
      }
    } else {
      cacheItem = new CacheItem();
      cacheItem.fileName = fileName;
      cacheItem.md5 = context.md5;
    }

    // Same flow as downloadDaub: set downloading, reset it in both handlers, and write the file
    // only on success.
    context.downloading = true;

    HTTPRequest request = AbsoluteWebServices.instance.getData(
      context.url,
      true,
      (data) => {
        context.downloading = false;

        DownloadManager.instance.downloadContext.save();
        saveData(data, this.cacheDirectoryPath, fileName, context.md5);

        if(onComplete != null) onComplete();
      },
      (code, error) => {
        context.downloading = false;

        DownloadManager.instance.downloadContext.save();

        if(onError != null) onError();
      }
    );

    return request;
  }

  #endregion

  #region PRIVATE CLASS FUNCTIONS

  void saveTexture(Texture2D texture, string fileName, string md5){
    //encodes texture into PNG and saves it as binary
    byte[] bytes = texture.EncodeToPNG();
    // Stored under the same cache path and index as downloaded data, so getTexture can read it
    // back.
    saveData(bytes, this.cacheDirectoryPath, fileName, md5);
  }

  void saveData(byte[] data, string path, string fileName, string md5) {
    // The bytes are written first; the index entry is then created or updated with the new size
    // and md5, and the index is saved.
    string writePath = Path.Combine(path, fileName);
    File.WriteAllBytes(writePath, data);
    if(_items.ContainsKey(fileName)) {
      CacheItem existingItem = _items[fileName];
      existingItem.fileSize = data.Length;
      existingItem.md5 = md5;
    } else {
      CacheItem item = new CacheItem();
      item.fileName = fileName;
      item.fileSize = data.Length;
      item.md5 = md5;
      _items.Add(fileName, item);
    }

    save();
  }

  void deleteData(string path, string fileName) {
    // Files that are not in the index are left on disk, since the index is the only record of what
    // this class owns.
    if(!_items.ContainsKey(fileName))
      return;

    _items.Remove(fileName);

    string deletePath = Path.Combine(path, fileName);
    // The index entry is removed before the file is deleted, and cache.mem is rewritten
    // afterwards.
    File.Delete(deletePath);

    save();
  }

  /// <summary>
  /// Clears the index and download context, destroys the textures loaded in memory and recreates an
  /// empty cache directory.
  /// </summary>
  public void clear() {
    _items.Clear();
    // DownloadContext.clear is called before the cache folder and index file are removed.
    DownloadContext.clear();

    foreach (Texture2D texture in _textures.Values) {
      Object.Destroy(texture);
    }
    _textures.Clear();

    // The folder is recreated only if it already existed; load creates it in any case on the next
    // start.
    if(Directory.Exists(this.cacheDirectoryPath)) {
      Directory.Delete(this.cacheDirectoryPath, true);
      Directory.CreateDirectory(this.cacheDirectoryPath);
    }

    if(File.Exists(this.cachePath)) {
      File.Delete(this.cachePath);
    }
  }

  public void removeTexture(string fileName) {
    // Unknown names are ignored, so this is safe to call after a texture was never loaded.
    if(!_textures.ContainsKey(fileName))
      return;

    Object.Destroy(_textures[fileName]);
    _textures.Remove(fileName);
  }

  Texture2D getTexture(string fileName) {
    // An indexed name is enough for a disk read even if the file is gone; a missing file gives an
    // empty byte array.
    if(!_items.ContainsKey(fileName))
      return null;

    if(_textures.ContainsKey(fileName))
      return _textures[fileName];

    string readPath = Path.Combine(this.cacheDirectoryPath, fileName);
    byte[] bytes = new byte[0];

    if (File.Exists (readPath)) {
      bytes = File.ReadAllBytes (readPath);
    }

    // The 1x1 RGBA32 texture is resized by LoadImage when the bytes decode as an image.
    Texture2D readTexture = new Texture2D (1, 1, TextureFormat.RGBA32, false);
    readTexture.LoadImage (bytes);

    // Textures stay in memory until removeTexture or clear destroys them, so every delete path
    // must call one or the Texture2D leaks.
    _textures.Add(fileName, readTexture);
    // The texture is cached whether or not decoding succeeded, so later calls return the same
    // object.
    return readTexture;
  }

  public bool hasFile(string fileName) {
    // Checks only the index and does not look at the file on disk.
    return _items.ContainsKey(fileName);
  }

  Texture2D tryFixBrokenTexture(Texture2D texture, string fileName) {
    // A texture whose raw data length equals BROKEN_FILE_BYTE_ARRAY_SIZE is treated as broken: its
    // file and index entry are deleted and the cached texture is destroyed.
    if (texture.GetRawTextureData().Length == BROKEN_FILE_BYTE_ARRAY_SIZE) {
      deleteData(this.cacheDirectoryPath, fileName);
      this.removeTexture(fileName);

      return new Texture2D (1, 1, TextureFormat.RGBA32, false);
    }

    return texture;
  }

  #endregion

}
