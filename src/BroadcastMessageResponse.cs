/*
 * Serializable server response that carries one Broadcast and three string fields on top of
 * MessageResponse.
 */
using System;
using UnityEngine;
using RotaryHeart.Lib.SerializableDictionary;
using com.absolute.data;

[Serializable]
public class BroadcastMessageResponse : MessageResponse
{
	public string showName;
	public string email;
	public string optIn;
	public Broadcast broadcast;
}
