/*
 * Read-only serialized wheel setup: its state, its slices and a list of float weights. The lists
 * are returned directly, so edits by callers change this object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DailySpinWheelContext {
    [SerializeField] private DailySpinWheel.WheelState _state;
    [SerializeField] private List<DailySpinSliceContext> _slices;
    [SerializeField] private List<float> _sliceWeights;

    /* PUBLIC PROPERTIES */
    public DailySpinWheel.WheelState state {
        get { return _state; }
    }
    public List<DailySpinSliceContext> slices {
        get { return _slices; }
    }
    public List<float> sliceWeights {
        get { return _sliceWeights;}
    }
}
