/*
 * Keeps stamp progress per location in two forms: the serialized list sp and a lookup keyed by
 * locationIndex that is built lazily from it. Both hold the same StampProgressContext objects, so
 * edits through the lookup show in the list. Entries added to the lookup reach the list only when
 * saveProgress rebuilds it, and after sp is replaced, loadProgress rebuilds the lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StampCollection
{
    private StampProgressDictionary _stampProgress = null;

    [SerializeField]
    private List<StampProgressContext> sp = new List<StampProgressContext>();
    [SerializeField]
    private int x = -1;

    public List<StampProgressContext> Sp
    {
        get
        {
            return sp;
        }
        set
        {
            sp = value;
        }
    }
    public StampProgressDictionary stampProgress
    {
        get
        {
            if(_stampProgress == null)
            {
                _stampProgress = new StampProgressDictionary();

                for (int i = 0; i < sp.Count; i++)
                {
                    // When two entries share a locationIndex, the first is kept and the rest are
                    // skipped.
                    if (_stampProgress.ContainsKey(sp[i].locationIndex)) { continue; }

                    _stampProgress.Add(sp[i].locationIndex, sp[i]);
                }
            }
            return _stampProgress;
        }
        set
        {
            _stampProgress = value;
        }
    }

    public int maxCollectIncrease
    {
        get
        {
            return x;
        }
        set
        {
            x = value;
        }
    }

    public StampProgressContext getOrCreateContextByLocationIndex(int locationIndex)
    {
        if (!stampProgress.ContainsKey(locationIndex))
        {
            // A new location gets a fresh context tagged with its index, and it is added to the
            // lookup only.
            stampProgress.Add(locationIndex, new StampProgressContext());
            stampProgress[locationIndex].locationIndex = locationIndex;
        }
        return stampProgress[locationIndex];
    }

    public void saveProgress()
    {
        // The lookup is built from the list before the list is cleared.
        StampProgressDictionary progress = stampProgress;
        sp.Clear();
        foreach(KeyValuePair<int, StampProgressContext> pair in progress)
        {
            sp.Add(pair.Value);
        }
    }

    public void loadProgress()
    {
        // Reading stampProgress here first builds it from sp if needed; it is then cleared and
        // rebuilt from the current list.
        stampProgress.Clear();
        for (int i = 0; i < sp.Count; i++)
        {
            if (stampProgress.ContainsKey(sp[i].locationIndex)) { continue; }

            stampProgress.Add(sp[i].locationIndex, sp[i]);
        }
    }
}
