/*
 * Delays building an avatar cell until its placeholder image first becomes visible. Start listens
 * for cull changes on a check image, and the first unculled event while the popup is active runs a
 * coroutine on the popup that replaces the loading object with an instantiated AvatarSelectItem.
 * Selection and new-alert state are kept here, so calls made before the cell exists are replayed
 * once it is built. Select reports each change to the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//used to controll when masks attached to a graphic are culled and rendered
public class AvatarSelectItemLoader : MonoBehaviour {

    [SerializeField]
    private GameObject _loadingObject;
  
    [SerializeField]
    private Image _cullCheckImage;
  
    [SerializeField]
    private int _avatarIndex;

    private AvatarSelectItem _avatarSelectItem;
    private AvatarSelectPopup _avatarSelectPopup;
    private bool _showNewAlert;
    private bool _selected;
    private bool _loaded;

    #region Properties

    public int avatarIndex
    {
        get { return _avatarIndex; }
        set { _avatarIndex = value; }
    }

    public AvatarSelectItem AvatarItem
    {
        get { return _avatarSelectItem; }
    }

    #endregion
  // Use this for initialization
  public void Start () 
  {
    _cullCheckImage.onCullStateChanged.AddListener (HandleOnCullStateChanged);
  }

  public void OnDestroy()
  {
    _cullCheckImage.onCullStateChanged.RemoveListener (HandleOnCullStateChanged);
    if(LeanTween.isTweening(gameObject))
    {
      LeanTween.Stop (gameObject);
    }
  }

  public void Init(AvatarSelectPopup popup_)
  {
    _avatarSelectPopup = popup_;
    _showNewAlert = false;
    _selected = false;

    if(_avatarSelectItem != null)
    {
      _avatarSelectItem.init (popup_, this, _avatarIndex);
    }
  }

  public void HandleOnCullStateChanged(bool culled_)
  {
    // Once a load has started, later cull changes are ignored, even before the coroutine removes
    // the listener.
    if (_loaded)
    {
      return;
    }
    if(culled_)
    {
      // Going off-screen before loading stops any tweens running on this object.
      if(LeanTween.isTweening(gameObject))
      {
        LeanTween.Stop (gameObject);
      }
    }
    else if(_avatarSelectPopup.gameObject.activeSelf)
    {
      // _loaded is set at once so a second visibility event arriving before the coroutine runs
      // cannot start another load.
      _avatarSelectPopup.StartCoroutine (LoadAvatarSelectItem());
      _loaded = true;
    }
  }

  private IEnumerator LoadAvatarSelectItem()
  {
    yield return new WaitForEndOfFrame ();

    _cullCheckImage.onCullStateChanged.RemoveListener (HandleOnCullStateChanged);
    Destroy (_loadingObject);
    _loadingObject = null;

    var avatarSelectItemGameObject = Instantiate (_avatarSelectPopup.AvatarSelectItemPrefab, transform);

    _avatarSelectItem = avatarSelectItemGameObject.GetComponent <AvatarSelectItem> ();
    _avatarSelectItem.init (_avatarSelectPopup, this, _avatarIndex);

    // Replays the alert and selection state that was set before the cell existed.
    if (_showNewAlert)
    {
      _avatarSelectItem.showNewAlert (_showNewAlert);
    }

    if (_selected)
    {
      _avatarSelectItem.select (_selected);
    }
    _avatarSelectPopup.onAvatarItemLoaded (this);
  }
  
	public void ShowNewAlert(bool shouldShow_ = true)
	{
		_showNewAlert = shouldShow_;

    if (_avatarSelectItem)
    {
      _avatarSelectItem.showNewAlert (_showNewAlert);
    }
	}

  public void bindUI ()
  {
    if(_avatarSelectItem)
    {
      _avatarSelectItem.bindUI ();
    }
  }

	public void Select(bool shouldSelect_)
	{
    // A repeated call with the same value does nothing, so the popup is told only about real
    // changes.
    if (_selected == shouldSelect_)
    {
      return;
    }

    _selected = shouldSelect_;

    if (_avatarSelectItem)
    {
      _avatarSelectItem.select (shouldSelect_);
    }
    
    if(_selected)
    {
      // Selecting a cell clears its new alert.
      ShowNewAlert (false);
    }

    _avatarSelectPopup.selectAvatar (this);
	}
}
