using System;
using UnityEngine;

/// <summary>
/// The postcard of a location. "{username}" in the text is replaced with the player's name.
/// </summary>
[Serializable]
public class PostcardContext
{
    [SerializeField] private string _postcardText = string.Empty;
    [SerializeField] private string _postcardImageUrl = string.Empty;

    public string postcardText { get { return _postcardText; } }
    public string postcardImageUrl { get { return _postcardImageUrl; } }
}
