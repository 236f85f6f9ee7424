using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The voices and music of a location, set on SoundContext.prefab in the location's audio bundle.
/// voices is indexed by Voice, so it needs an entry for every value up to READY.
/// </summary>
[Serializable]
public class LocationSoundContext
{
    /// <summary>
    /// Values 0 to 74 are the ball calls 1 to 75 (ball n is value n - 1). READY is read as
    /// voices[79] at the start of a round, so its number is fixed.
    /// </summary>
    public enum Voice
    {
        B1, B2, B3, B4, B5, B6, B7, B8, B9, B10, B11, B12, B13, B14, B15,
        I16, I17, I18, I19, I20, I21, I22, I23, I24, I25, I26, I27, I28, I29, I30,
        N31, N32, N33, N34, N35, N36, N37, N38, N39, N40, N41, N42, N43, N44, N45,
        G46, G47, G48, G49, G50, G51, G52, G53, G54, G55, G56, G57, G58, G59, G60,
        O61, O62, O63, O64, O65, O66, O67, O68, O69, O70, O71, O72, O73, O74, O75,
        OVER,
        READY = 79
    }

    [SerializeField] private List<LocationVoice> _voices = new List<LocationVoice>();
    [SerializeField] private AudioClip _backgroundMusic;

    public List<LocationVoice> voices { get { return _voices; } }
    public AudioClip backgroundMusic { get { return _backgroundMusic; } }
}
