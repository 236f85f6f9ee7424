using System;
using UnityEngine;

namespace com.absolute
{
	/// <summary>
	/// The install's persistent id: made once, kept in PlayerPrefs, and used as the device id
	/// (UserInfo.Device) in the calls to the server.
	/// </summary>
	public class UUIDManager
	{
		private const string PLAYER_PREF_KEY = "uuid";

		private static UUIDManager _instance = new UUIDManager();

		private string _uuid = string.Empty;

		public static UUIDManager instance
		{
			get { return _instance; }
		}

		public string uuid
		{
			get { return _uuid; }
		}

		public void init()
		{
			_uuid = PlayerPrefs.GetString(PLAYER_PREF_KEY, string.Empty);

			if (string.IsNullOrEmpty(_uuid))
			{
				_uuid = Guid.NewGuid().ToString();
				PlayerPrefs.SetString(PLAYER_PREF_KEY, _uuid);
			}
		}
	}
}
