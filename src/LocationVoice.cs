using System;
using UnityEngine;

/// <summary>
/// One voice line of a location; the alternate clip is optional.
/// </summary>
[Serializable]
public class LocationVoice
{
    [SerializeField] private AudioClip _sound;
    [SerializeField] private AudioClip _alternateSound;

    public AudioClip sound { get { return _sound; } }
    public AudioClip alternateSound { get { return _alternateSound; } }
}
