using UnityEngine;

/// <summary>
/// Carries a location's sound context on SoundContext.prefab inside its audio bundle.
/// </summary>
public class SoundContextComponent : MonoBehaviour
{
    [SerializeField] private LocationSoundContext _context;

    public LocationSoundContext context { get { return _context; } }
}
