using UnityEngine;

/// <summary>
/// Custom look of a location's round, loaded as LocationUIContext.asset from its custom UI bundle.
/// </summary>
public class LocationUIContext : ScriptableObject
{
    [SerializeField] private Sprite _boardSprite;

    public Sprite boardSprite { get { return _boardSprite; } }
}
