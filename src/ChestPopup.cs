using System.Collections.Generic;
using com.absolute.data;
using com.absolute.system;
using UnityEngine;

/// <summary>
/// Opens the chests won in a round with keys: one item per chest, normal ones first. The items
/// charge their own keys, roll and credit the reward; this popup counts what is left and goes on
/// down the results chain when it closes.
/// </summary>
public class ChestPopup : Popup {
    public delegate void OnUsedAllKeys();
    public event OnUsedAllKeys UsedAllKeysEvent;

    public delegate void OnAllChestsOpened();
    public event OnAllChestsOpened AllChestsOpenedEvent;

    [SerializeField] private GameObject _chestItemPrefab;
    [SerializeField] private Transform _chestContainer;

    private RoundEarningsContext _roundEarnings;
    private List<ChestPopupItem> _chests = new List<ChestPopupItem>();
    private bool _outOfKeys;

    public RoundEarningsContext roundEarnings { get { return _roundEarnings; } }
    public List<ChestPopupItem> chests { get { return _chests; } }

    public static void open(RoundEarningsContext roundEarnings_) {
        PopupManager.instance.openPopup<ChestPopup>(PopupManager.PopupId.CHEST, popup => {
            popup._roundEarnings = roundEarnings_;
            popup.init();
            popup.show(true);
        });
    }

    /// <summary>
    /// A reused popup drops the last round's items first.
    /// </summary>
    private void init() {
        for (int i = 0; i < _chests.Count; i++) {
            Destroy(_chests[i].gameObject);
        }
        _chests.Clear();
        _outOfKeys = false;

        int total = _roundEarnings.chests + _roundEarnings.epicChests;
        for (int i = 0; i < total; i++) {
            ChestPopupItem item = Instantiate(_chestItemPrefab, _chestContainer).GetComponent<ChestPopupItem>();
            item.init(this, i >= _roundEarnings.chests);
            item.animateIn(0.25f + i * 0.15f);
            _chests.Add(item);
        }
    }

    /// <summary>
    /// Called by an item as it opens, before it marks itself opened and before its keys are taken,
    /// so the count below is made as it will be afterwards.
    /// </summary>
    public void onChestOpened(ChestPopupItem item) {
        int keysLeft = UserInfo.instance.Unlocks - item.requiredChestKeys;
        bool anyClosed = false;
        bool anyAffordable = false;
        for (int i = 0; i < _chests.Count; i++) {
            if (_chests[i] == item || _chests[i].opened) {
                continue;
            }
            anyClosed = true;
            anyAffordable |= _chests[i].requiredChestKeys <= keysLeft;
        }

        if (!anyClosed) {
            if (AllChestsOpenedEvent != null) {
                AllChestsOpenedEvent();
            }
        } else if (!anyAffordable) {
            raiseUsedAllKeys();
        }
    }

    /// <summary>
    /// Opens the closed chests one after another. An item always calls back, even short of keys,
    /// so the chain never stalls; chests still closed at the end mean the keys ran out.
    /// </summary>
    public void openAllChests() {
        openChestFrom(0);
    }

    private void openChestFrom(int index) {
        if (index >= _chests.Count) {
            if (_chests.Exists(chest => !chest.opened)) {
                raiseUsedAllKeys();
            }
            return;
        }
        _chests[index].openChest(0.25f, () => openChestFrom(index + 1));
    }

    private void raiseUsedAllKeys() {
        if (_outOfKeys) {
            return;
        }
        _outOfKeys = true;
        if (UsedAllKeysEvent != null) {
            UsedAllKeysEvent();
        }
    }

    /// <summary>
    /// The chest step is spent once the popup closes: unopened chests are forfeit, and the saved
    /// round no longer offers them.
    /// </summary>
    public override void close() {
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        show(false, () => {
            _roundEarnings.chests = 0;
            _roundEarnings.epicChests = 0;
            _roundEarnings.save();
            RoundEarningsPopup.openNextResult(_roundEarnings);
            base.close();
        });
    }
}
