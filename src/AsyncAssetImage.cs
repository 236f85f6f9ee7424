/*
 * Puts a sprite on this object's Image from an asset bundle. It asks AssetBundleManager for a
 * GameObject asset by bundle, directory and asset name, then copies the sprite of that object's
 * SpriteRenderer to the Image. The load runs on Start when the inspector flag is set, or whenever
 * Execute is called.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class AsyncAssetImage : MonoBehaviour
{
    #region INSPECTOR

    [SerializeField, Tooltip("If true, Image sprite will try to replace on Start()")]
    private bool _executeOnStart;

    [SerializeField]
    private string _bundleName;
    [SerializeField]
    private string _assetName;
    [SerializeField]
    private string _directory;
    [SerializeField]
    private Image _assetImage;

    #endregion

    //--------------------------------------------------------------------
    #region PROPERTIES

    public string BundleName
    {
        get { return _bundleName; }
        set { _bundleName = value; }
    }

    public string AssetName
    {
        get { return _assetName; }
        set { _assetName = value;}
    }

    public string directory
    {
        get { return _directory; }
        set { _directory = value;}
    }

    public Image assetImage
    {
        // Falls back to the Image on this object when none was assigned in the inspector;
        // RequireComponent keeps one present.
        get
        {
            if(_assetImage == null)
            {
                _assetImage = GetComponent<Image>();
            }

            return _assetImage;
        }
    }

    #endregion

    //--------------------------------------------------------------------
    #region SPECIAL FUNCTIONS

    void Start()
    {
        if (_executeOnStart)
        {
            LoadAsset();
        }
    }

    /// <summary>
    /// A null or empty argument keeps the current value: Execute(null, "icon", null) reloads with a
    /// new asset name but the same bundle and directory.
    /// </summary>
    public void Execute(string bundleName_, string assetName_, string directory_)
    {
        if(!string.IsNullOrEmpty(bundleName_))
        {
            BundleName = bundleName_;
        }

        if(!string.IsNullOrEmpty(assetName_))
        {
            AssetName = assetName_;
        }

        if (!string.IsNullOrEmpty(directory_))
        {
            _directory = directory_;
        }
        LoadAsset();
    }
#endregion

//--------------------------------------------------------------------
#region PRIVATE

    private void LoadAsset()
    {
        // The callback runs inside this call if the bundle is cached, or frames later if it is
        // still opening.
        AssetBundleManager.instance.loadBundleAsset<GameObject>(_bundleName, _directory, _assetName, (bundleObject) => {
            if (bundleObject != null)
            {
                SpriteRenderer spriteRenderer = bundleObject.GetComponent<SpriteRenderer>();

                // this != null is false once the component is destroyed, so a load that ends after
                // that leaves the image alone; if any check fails, the old sprite stays.
                if (spriteRenderer != null && this != null && assetImage != null && spriteRenderer.sprite != null)
                {
                    assetImage.sprite = spriteRenderer.sprite;
                }
            }
        });
    }

    #endregion
}
