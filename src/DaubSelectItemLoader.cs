using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is the indirect load class for the Daub Select Menu. It takes
/// care of trigering when the underlying Daub Item should be loaded.
/// </summary>
public class DaubSelectItemLoader : MonoBehaviour
{
    [SerializeField] private GameObject _loadingObject;
    [SerializeField] private Image _cullCheckImage;
    [SerializeField] private int _daubIndex;
    
    private DaubSelectItem _daubSelectItem;
    private DaubSelectPopup _daubSelectPopup;
    private bool _showNewAlert;
    private bool _selected;
    private bool _loaded;

    /// <summary>
    /// The Daub Select Item's index.
    /// </summary>
    public int DaubIndex
    {
        get
        {
            return _daubIndex;
        }
        set
        {
            _daubIndex = value;
        }
    }

    /// <summary>
    /// The underlying Daub Select Item we are hopefully loading.
    /// </summary>
    public DaubSelectItem daubSelectItem
    {
        get
        {
            return _daubSelectItem;
        }
    }

    // Script lifecyle methods.
    public void Start() 
    {
        // Loading is driven only by cull changes; an entry that never changes cull state is never
        // loaded.
        _cullCheckImage.onCullStateChanged.AddListener(HandleOnCullStateChanged);
    }
    
    public void OnDestroy()
    {
        _cullCheckImage.onCullStateChanged.RemoveListener(HandleOnCullStateChanged);
        
        // Tweens are stopped before the object goes away so none keeps running against a destroyed
        // object.
        if (LeanTween.isTweening(gameObject))
        {
            LeanTween.Stop(gameObject);
        }
    }

    /// <summary>
    /// Initialize the loader's data fields and then initialize the underlying
    /// Daub Select Item if it exists.
    /// </summary>
    public void Init(DaubSelectPopup popup_)
    {
        _daubSelectPopup = popup_;
        _showNewAlert = false;
        _selected = false;

        // On the first Init no item exists yet; the load coroutine calls init itself once the item
        // is created.
        if (_daubSelectItem != null)
        {
            _daubSelectItem.init(_daubSelectPopup, this, _daubIndex);
        }
    }

    /// <summary>
    /// Toggles loading our daub select item prefab if we are unculled.
    /// </summary>
    public void HandleOnCullStateChanged(bool culled_)
    {
        if (_loaded)
        {
            return;
        }
        
        if (culled_)
        {
            // We were culled - if we were tweening, stop that.
            if (LeanTween.isTweening(gameObject))
            {
                LeanTween.Stop(gameObject);
            }
        }
        else if (_daubSelectPopup.gameObject.activeSelf)
        {
            // We're unculled and the popup is active, load.
            _daubSelectPopup.StartCoroutine(LoadDaubSelectItem());
            // Set before the coroutine runs, so a later cull change during the end-of-frame wait
            // returns early and never starts a second load.
            _loaded = true;
        }
        return;
    }

    /// <summary>
    /// Loads the Daub Select Item that corresponds with this loader.
    /// </summary>
    private IEnumerator LoadDaubSelectItem()
    {
        // Wait until the end fo the update cycle so that we pick up on changes
        // in the scroller's hierarchy.
        yield return new WaitForEndOfFrame();

        // Remove the culling event since we no longer need it.
        _cullCheckImage.onCullStateChanged.RemoveListener(HandleOnCullStateChanged);
        
        // Kill the loading image GO.
        Destroy(_loadingObject);
        _loadingObject = null;

        // Create the object under our transform.
        GameObject obj = Instantiate(_daubSelectPopup.DaubSelectItemPrefab,transform);
        // The prefab must carry a DaubSelectItem on its root, or this is null and the init below
        // throws.
        _daubSelectItem = obj.GetComponent<DaubSelectItem>();

        // Initialize the underlying object's properties
        _daubSelectItem.init(_daubSelectPopup, this, _daubIndex);

        // Alert and selection set before loading are only stored in fields; they are replayed here
        // onto the new item, after init.
        if (_showNewAlert)
        {
            _daubSelectItem.showNewAlert(_showNewAlert);
        }
        
        if (_selected)
        {
            _daubSelectItem.select(_selected);
        }

        _daubSelectPopup.onDaubItemLoaded(this);
    }

    /// <summary>
    /// Toggles showing the new alert if it has been loaded.
    /// Stores the value for when we do load.
    /// </summary>
    public void ShowNewAlert(bool shouldShow_ = true)
    {
        _showNewAlert = shouldShow_;

        // Uses Unity's object test, so a destroyed item counts as absent and the value is only
        // stored.
        if (_daubSelectItem)
        {
            _daubSelectItem.showNewAlert(_showNewAlert);
        }
    }

    /// <summary>
    /// Triggers us binding the UI.
    /// </summary>
    public void bindUI()
    {
        if (_daubSelectItem)
        {
            _daubSelectItem.bindUI();
        }
    }
    
    /// <summary>
    /// Toggles selecting this daub select item.
    /// </summary>
    public void Select(bool shouldSelect_)
    {
        // Repeating the current state does nothing, so the popup is not told again about a
        // selection it already has.
        if (_selected == shouldSelect_)
        {
            return;
        }
        
        _selected = shouldSelect_;

        if (_daubSelectItem)
        {
            _daubSelectItem.select(shouldSelect_);
        }

        // Only selecting clears the new badge and notifies the popup; deselecting just updates the
        // item.
        if (_selected)
        {
            ShowNewAlert(false);
            _daubSelectPopup.selectDaub(this);
        }
    }
    
}
