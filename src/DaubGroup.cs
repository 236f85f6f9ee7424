/*
 * ScriptableObject asset that stores one sprite and exposes it through a read-only property.
 */
using UnityEngine;

public class DaubGroup : ScriptableObject {
    private const int DOWNLOADED_START_INDEX = 52;
    private const int LAST_DAUB_INDEX = 66;

    [SerializeField] private Sprite _sprite;

    public Sprite sprite {
        get { return _sprite; }
    }
}
