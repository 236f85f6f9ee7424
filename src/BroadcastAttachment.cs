/*
 * Serializable reward bundle attached to a broadcast: a count for each currency to grant, plus a
 * flag asking the client to clear its cache.
 */
using System;
using UnityEngine;
using RotaryHeart.Lib.SerializableDictionary;
using com.absolute.data;
using com.absolute.system;

[Serializable]
public class BroadcastAttachment
{
	[SerializeField]
	private int coins;
	[SerializeField]
	private int powerups;
	[SerializeField]
	private int unlocks;
	[SerializeField]
	private int tickets;
	[SerializeField]
	private int spintokens;
	[SerializeField]
	private int clearCache;

	public int Coins {
		get { return coins; }
	}

	public int Powerups {
		get { return powerups; }
	}

	public int Unlocks {
		get { return unlocks; }
	}

	public int Tickets {
		get { return tickets; }
	}

	public int SpinTokens {
		get { return spintokens; }
	}

	/// <summary>
	/// Stored as an int; any nonzero value reads as true.
	/// </summary>
	public bool ClearCache {
		get { return clearCache != 0; }
	}
}
