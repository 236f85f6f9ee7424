/*
 * Compact save record of a weekly achievement: its unique id, its current progress, and completion
 * stored as 1 or 0. On load any nonzero completion value reads back as true.
 */
using System;
using UnityEngine;

[Serializable]
public class WeeklyAchievementSaveContext {
    [SerializeField] private string _i;
    [SerializeField] private int _p;
    [SerializeField] private int _c;

    public WeeklyAchievementSaveContext(WeeklyAchievementContext copy) {
        _i = copy.uniqueID;
        _p = copy.currentProgress;
        _c = copy.complete ? 1 : 0;
    }

    public string uniqueID {
        get { return _i; }
    }

    public int currentProgress {
        get { return _p; }
    }

    public bool complete {
        get { return _c != 0; }
    }
}
