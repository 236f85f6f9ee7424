/*
 * Base record for a piece of unlockable content: id, location, obtain method, category, stamp
 * index, coin amount and a downloaded-content flag. Subclasses and deserialization fill the
 * protected fields, and callers see read-only properties. Only the sprite, which is not
 * serialized, is set at runtime.
 */
using System;
using UnityEngine;
using com.absolute.system;

[Serializable]
public class ContentItemContext {

    public const int CONTENT_NOT_FOUND = -1;

    [SerializeField] protected int _id;
    [SerializeField] protected LocationContext.Location _location;
    [SerializeField] protected ObtainMethod _obtainMethod;
    [SerializeField] protected ContentCategory _category;
    [SerializeField] protected int _stampIndex;
    [SerializeField] protected int _coinAmount;
    protected Sprite _sprite;
    [SerializeField] protected bool _isDownloadedContent;

    public int id {
        get { return _id; }
    }

    public LocationContext.Location location {
        get { return _location; }
    }

    public ObtainMethod obtainMethod {
        get { return _obtainMethod; }
    }

    public ContentCategory category {
        get { return _category; }
    }

    public int stampIndex {
        get { return _stampIndex; }
    }

    public int coinAmount {
        get { return _coinAmount; }
    }

    public bool isDownloadedContent {
        get { return _isDownloadedContent; }
    }

    public Sprite sprite {
        get { return _sprite; }
        set { _sprite = value; }
    }

    /* STATIC FUNCTIONS */
    public static ContentCategory getRandomCategory() {
        int categoryIndex = Utils.weightedRandom(MainGame.instance.settingsContext.contentCategoryWeights);
        // weightedRandom yields a zero-based position in the weight list. Adding one makes
        // position 0 become category value 1.
        categoryIndex++;
        return (ContentCategory)categoryIndex;
    }
}
