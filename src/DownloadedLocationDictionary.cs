/*
 * Serializable dictionary of downloadable locations, keyed by location name in DownloadContext.
 */
using System;
using RotaryHeart.Lib.SerializableDictionary;

[Serializable]
public class DownloadedLocationDictionary : SerializableDictionaryBase<string, DownloadableLocationContext>
{}
