using System;
using UnityEngine;

/// <summary>
/// The saved form of one daily achievement; the rest is looked up again by trait on restore.
/// </summary>
[Serializable]
public class LeanAchievementContext
{
    [SerializeField] private string _trait = string.Empty;
    [SerializeField] private int _currentProgress;
    [SerializeField] private bool _complete;
    [SerializeField] private LocationContext.Location _location;

    public LeanAchievementContext()
    {
    }

    public LeanAchievementContext(AchievementContext copy)
    {
        _trait = copy.trait;
        _currentProgress = copy.currentProgress;
        _complete = copy.complete;
        _location = copy.location;
    }

    public string trait { get { return _trait; } }
    public int currentProgress { get { return _currentProgress; } }
    public bool complete { get { return _complete; } }
    public LocationContext.Location location { get { return _location; } }
}
