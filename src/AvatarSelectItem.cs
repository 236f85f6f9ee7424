/*
 * Draws one avatar cell in a picker popup, created and driven by AvatarSelectItemLoader. init
 * stores the popup, loader and index, subscribes to the popup's colour events, and binds the UI
 * both at once and again when the async image load finishes. bindUI derives every visual from the
 * download state, the user's avatar counts (locked when absent, greyed when zero) and the selected
 * flag. Clicks go through the loader, which calls select back.
 */
using com.absolute.data;
using com.absolute.system;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class AvatarSelectItem : MonoBehaviour
{
    #region Private Fields

    private AvatarSelectPopup _avatarSelectPopup;

    [SerializeField]
    private Image backgroundImage;
    
    [FormerlySerializedAs("flairImage")]
    [SerializeField]
    private Image _avatarAmountContainerImage;
    
    [SerializeField]
    private Image avatarImage;

    [FormerlySerializedAs("numberOrAmount")]
    [SerializeField]
    private TMP_Text _amountText;

    [SerializeField]
    private AsyncAvatarImage _asyncAvatarImage;
    
    [SerializeField]
    private GameObject newAlert;

    [SerializeField]
    private GameObject lockIcon;

    [SerializeField]
    private Color lockedColor;

    private int _avatarIndex;
    private Material _undownloadedMaterial;
    private AvatarSelectItemLoader _avatarItemLoader;
    
    private bool _subscribedToEvents;
    private bool _selected;
    #endregion

    #region Public Methods

    public AsyncAvatarImage asyncAvatarImage => _asyncAvatarImage;
    
    public int avatarIndex => _avatarIndex;

    public AvatarContext context => DownloadManager.instance.avatars[_avatarIndex];

    /// <summary>
    /// An index with no entry in the user's avatar dictionary counts as locked.
    /// </summary>
    public bool isLocked => !UserInfo.instance.Collections.avatarDictionary.ContainsKey(_avatarIndex);

    /// <summary>
    /// Reads the count directly, so it assumes the entry exists; isSelectable checks isLocked first
    /// and short-circuits before reaching it.
    /// </summary>
    public bool hasInventory => UserInfo.instance.Collections.avatarDictionary[_avatarIndex] > 0;
    public bool isSelectable => !isLocked && hasInventory;
    
    public void init(AvatarSelectPopup avatarSelectPopup_, AvatarSelectItemLoader avatarItemLoader_, int avatarIndex_)
    {
        _avatarSelectPopup = avatarSelectPopup_;
        subscribeToEvents(true);
        _avatarItemLoader = avatarItemLoader_;
        _avatarIndex = avatarIndex_;
        _selected = false;

        // The callback checks this != null because the cell may be destroyed before the load
        // finishes, and Unity's overloaded equality reports destroyed objects as null.
        _asyncAvatarImage.Execute(_avatarIndex, (bool success) =>
        {
            if (this != null)
            {
                bindUI();
            }
        });
        
        // Also binds right away, so the cell shows its current state without waiting for the image
        // load.
        bindUI();
    }

    private void OnDestroy() => subscribeToEvents(false);

    private void subscribeToEvents(bool subscribe)
    {
        // Repeated subscribe or unsubscribe calls do nothing, so handlers are never added twice
        // and OnDestroy does nothing if nothing was subscribed.
        if (_subscribedToEvents == subscribe) return;

        _subscribedToEvents = subscribe;

        if (subscribe)
        {
            if (_avatarSelectPopup != null)
            {
                _avatarSelectPopup.ColorSelectedEvent += onColorSelected;
                // Preview and confirm both just rebind, because bindUI reads the popup's
                // currentPreviewColor rather than the event argument.
                _avatarSelectPopup.ColorPreviewEvent += onColorSelected;
            }
        }
        else
        {
            if (_avatarSelectPopup != null)
            {
                _avatarSelectPopup.ColorSelectedEvent -= onColorSelected;
                _avatarSelectPopup.ColorPreviewEvent -= onColorSelected;
            }
        }
    }

    private void onColorSelected(AvatarContext.Color selectedColor)
    {
        // Locked or zero-count avatars keep their lock tint or grayscale, so colour changes skip
        // them.
        if (!isSelectable) return;
        
        bindUI();
    }

    public void onClick()
    {
        // Stopping the named tween and resetting the scale first lets rapid clicks restart the
        // bounce from full size instead of stacking scales.
        LeanTween.StopByName($"bounce{_avatarIndex}");

        transform.localScale = Vector3.one;
        
        // Scales from 0.85 back up to 1 over half a second with an elastic ease.
        LeanTween.
            ScaleFrom(
                gameObject,
                new Vector3(0.85f, 0.85f, 0.85f),
                .5f,
                0
                )
            .setEase(LeanTweenType.easeOutElastic)
            .setName($"bounce{_avatarIndex}");

        // The bounce plays even on the selected cell; only the sound and the selection are
        // skipped.
        if (_selected) return;
        
        SoundManager.instance.playSound(SoundManager.Sound.CLICK2);
        // Selection goes through the loader so its stored state and the popup stay in step; the
        // loader calls back select(true).
        _avatarItemLoader.Select(true);
    }

    public void showNewAlert(bool shouldShow = true)
    {
        if (newAlert != null)
        {
            newAlert.SetActive(shouldShow);
        }
    }
    public void select(bool shouldSelect)
    {
        _selected = shouldSelect;

        // The popup has one shared sparkle effect: selecting an epic cell reparents it here and
        // selecting any other cell hides it. Deselecting leaves it where it is.
        if (_selected)
        {
            if (context.category == ContentCategory.EPIC)
            {
                _avatarSelectPopup.epicSparkles.SetParent(this.transform, false);
                _avatarSelectPopup.epicSparkles.localPosition = Vector3.zero;
                _avatarSelectPopup.epicSparkles.gameObject.SetActive(true);
            }
            else
            {
                _avatarSelectPopup.epicSparkles.gameObject.SetActive(false);
            }
        }

        bindUI();
    }
    
    public void bindAmountUI()
    {
        var amount = UserInfo.instance.Collections.avatarDictionary[_avatarIndex];
        // The n0 format adds group separators and no decimals, e.g. 1234 becomes 1,234 in an
        // English culture.
        _amountText.text = amount.ToString("n0");
        _avatarAmountContainerImage.material =
            !hasInventory
                ? _avatarSelectPopup.grayscaleMaterial
                : null;
        _avatarAmountContainerImage.gameObject.SetActive(true);
    }
    
    public void bindUI()
    {
        // The previous per-cell material copy is destroyed before a new bind so instances do not
        // pile up; clearing the image material here also drops any grayscale set earlier.
        if (_undownloadedMaterial != null)
        {
            Destroy(_undownloadedMaterial);
            avatarImage.material = null;
        }

        // Check for download
        var missingDownload = DownloadManager.instance.avatars[_avatarIndex].missingDownload;
        // Precedence is missing download, then locked, then the normal preview colour; the lock
        // icon and count below are decided separately.
        if (missingDownload)
        {
            avatarImage.color = Color.white;
            // Each cell owns its own copy of the shared material until the next bind destroys it.
            _undownloadedMaterial = new Material(MainGame.instance.contentContext.undownloadedMaterial);
            avatarImage.material = _undownloadedMaterial;
        }
        else if (isLocked)
        {
            avatarImage.material = null;
            avatarImage.color = lockedColor;
        }
        else
        {
            avatarImage.applyAvatarColor(_avatarSelectPopup.currentPreviewColor);
        }

        if (isLocked)
        {
            _avatarAmountContainerImage.gameObject.SetActive(false);
            lockIcon.SetActive(true);
        }
        else
        {
            // Only tradable avatars show their count.
            if (DownloadManager.instance.avatars[_avatarIndex].isTradable)
            {
                bindAmountUI();
            }
            else
            {
                _avatarAmountContainerImage.gameObject.SetActive(false);
            }

            // A zero count overrides whatever material was set above, including the undownloaded
            // copy.
            if (!hasInventory)
            {
                avatarImage.material = _avatarSelectPopup.grayscaleMaterial;
            }
            
            lockIcon.SetActive(false);
        }
        
        //Check for selection
        if (_selected)
        {
            backgroundImage.enabled = true;
            // The background colour comes from the category, and epic cells also get the popup's
            // epic material.
            backgroundImage.color = Utils.toColor(context.category);
            backgroundImage.material = context.category == ContentCategory.EPIC ? _avatarSelectPopup.epicMaterial : null;
        }
        else
        {
            backgroundImage.enabled = false;
        }
    }
    #endregion
    
}
