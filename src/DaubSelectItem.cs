/*
 * Shows one daub in the popup's daub grid, keyed by its index into DownloadManager's daubbers.
 * init stores the popup and loader, hooks the popup's color events, caches the lock state, starts
 * the async image load and binds right away. bindUI binds again when the load finishes and on
 * every color change. bindUI picks between three looks: an undownloaded material copy for missing
 * downloads, a flat tint when locked, or the popup's current preview color otherwise. A selected
 * item also gets a background tinted by its category. Clicking passes selection through the
 * loader, and select moves the popup's shared epic sparkles onto this item.
 */
using System;
using com.absolute.data;
using com.absolute.system;
using UnityEngine;
using UnityEngine.UI;

public class DaubSelectItem : MonoBehaviour {
    [SerializeField] private Image daubImage;

    [SerializeField] private AsyncDaubberImage _daubberAsyncImage;

    [SerializeField] private Image backgroundImage;

    [SerializeField] private GameObject newAlert;

    [SerializeField] private GameObject lockIcon;

    /// <summary>
    /// Per-item copy of the shared undownloaded material, owned here and destroyed on every rebind
    /// and in OnDestroy.
    /// </summary>
    private Material _undownloadedMaterial;

    [SerializeField] private Color lockedColor;

    [SerializeField] private int _daubIndex;
    private DaubSelectPopup _daubSelectPopup;
    private DaubSelectItemLoader _daubItemLoader;
    private bool _selected;
    private bool _subscribedToEvents;
    /// <summary>
    /// Set only in init, so an unlock that happens later doesn't show until init runs again.
    /// </summary>
    private bool _locked;

    private void subscribeToEvents(bool subscribe) {
        if (_subscribedToEvents == subscribe) {
            return;
        }

        _subscribedToEvents = subscribe;

        if (subscribe) {
            if (_daubSelectPopup != null) {
                _daubSelectPopup.ColorSelectedEvent += onColorSelected;
                // Both selection and preview go to one handler, because bindUI recolors the daub
                // from the popup's current preview color either way.
                _daubSelectPopup.ColorPreviewEvent += onColorSelected;
            }
        } else {
            if (_daubSelectPopup != null) {
                _daubSelectPopup.ColorSelectedEvent -= onColorSelected;
                _daubSelectPopup.ColorPreviewEvent -= onColorSelected;
            }
        }
    }

    private void onColorSelected(DaubContext.Color selectedColor) {
        // Locked items keep their locked tint, so color changes don't need a rebind.
        if (_locked) {
            return;
        }

        bindUI();
    }

    public AsyncDaubberImage daubberAsyncImage {
        get { return _daubberAsyncImage; }
    }

    public int daubIndex {
        get { return _daubIndex; }
    }

    public DaubContext context {
        // Looks the entry up in the downloaded daubber list by this item's index on every access.
        get { return DownloadManager.instance.daubbers[_daubIndex]; }
    }

    public bool isLocked {
        get { return !UserInfo.instance.Collections.UnlockedDaubs.Contains(_daubIndex); }
    }

    public void init(DaubSelectPopup popup_, DaubSelectItemLoader daubItemLoader_, int daubIndex_) {
        _daubSelectPopup = popup_;
        subscribeToEvents(true);

        _daubItemLoader = daubItemLoader_;
        _daubIndex = daubIndex_;
        _selected = false;

        _locked = isLocked;

        _daubberAsyncImage.Execute(_daubIndex,
            success => {
                // The load can finish after the item is destroyed; Unity's null check skips
                // binding in that case.
                if (this != null) {
                    bindUI();
                }
            });

        bindUI();
    }

    private void OnDestroy() {
        subscribeToEvents(false);
        if (_undownloadedMaterial != null) {
            Destroy(_undownloadedMaterial);
        }
    }

    public void showNewAlert(bool shouldShow = true) {
        if (newAlert != null) {
            newAlert.SetActive(shouldShow);
        }
    }

    public void onClick() {
        // Each bounce tween is named per index, so a quick second click restarts only this item's
        // bounce.
        LeanTween.StopByName($"bounce{_daubIndex}");

        // Resets the scale first, so ScaleFrom always runs from 1.2 back to 1 even when a bounce
        // was interrupted.
        transform.localScale = Vector3.one;
        LeanTween.ScaleFrom(gameObject, new Vector3(1.2f, 1.2f, 1.2f), 0.1f).setEase(LeanTweenType.easeOutQuad)
            .setName($"bounce{_daubIndex}");

        // An item that is already selected still bounces but plays no sound and doesn't select
        // again.
        if (_selected) {
            return;
        }

        SoundManager.instance.playSound(SoundManager.Sound.CLICK2);
        // Selection goes through the loader rather than select directly.
        _daubItemLoader.Select(true);
    }

    public void select(bool shouldSelect) {
        _selected = shouldSelect;

        if (_selected) {
            // The sparkles object is shared by the popup, so selecting an epic item reparents it
            // here, while a non-epic selection hides it.
            if (context.category == ContentCategory.EPIC) {
                _daubSelectPopup.epicSparkles.SetParent(transform, false);
                _daubSelectPopup.epicSparkles.localPosition = Vector3.zero;
                _daubSelectPopup.epicSparkles.gameObject.SetActive(true);
            } else {
                _daubSelectPopup.epicSparkles.gameObject.SetActive(false);
            }
        }

        bindUI();
    }

    public void bindUI() {
        // The previous material copy is destroyed before a new look is chosen, so repeated binds
        // don't pile up materials.
        if (_undownloadedMaterial != null) {
            Destroy(_undownloadedMaterial);
            daubImage.material = null;
        }

        var isMissing = DownloadManager.instance.daubbers[_daubIndex].missingDownload;

        if (isMissing) {
            daubImage.color = Color.white;
            _undownloadedMaterial = new Material(MainGame.instance.contentContext.undownloadedMaterial);
            daubImage.material = _undownloadedMaterial;
        } else if (_locked) {
            daubImage.material = null;
            daubImage.color = lockedColor;
        } else {
            // Unlocked, downloaded daubs take the popup's current preview color.
            daubImage.applyDaubColor(_daubSelectPopup.currentPreviewColor);
        }

        if (lockIcon != null) {
            lockIcon.SetActive(_locked);
        }

        // Only the selected item shows a background, tinted by category, with the popup's epic
        // material for epic daubs.
        if (_selected) {
            backgroundImage.enabled = true;
            backgroundImage.color = Utils.toColor(context.category);
            backgroundImage.material = context.category == ContentCategory.EPIC ? _daubSelectPopup.epicMaterial : null;
        } else {
            backgroundImage.enabled = false;
        }
    }
}
