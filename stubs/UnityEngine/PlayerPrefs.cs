// Stand-in for UnityEngine.PlayerPrefs: one JSON file (PlayerPrefs.json) in Application.persistentDataPath, written on every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		private static Store s_store;
		private static string s_path;

		private static Store store
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (s_store == null || s_path != path)
				{
					s_path = path;
					s_store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
				}
				return s_store;
			}
		}

		internal static void reload()
		{
			s_store = null;
		}

		public static void Save()
		{
			write();
		}

		internal static void write()
		{
			if (s_store != null)
			{
				File.WriteAllText(s_path, JsonConvert.SerializeObject(s_store, Formatting.Indented));
			}
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			int value;
			return store.ints.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			store.strings.Remove(key);
			store.ints[key] = value;
			// Unity keeps changes in memory until Save or a normal quit; here every set and every
			// delete that removes a key rewrites the whole file.
			write();
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return store.strings.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			store.ints.Remove(key);
			store.strings[key] = value ?? "";
			write();
		}

		public static bool HasKey(string key)
		{
			return store.ints.ContainsKey(key) || store.strings.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (store.ints.Remove(key) | store.strings.Remove(key))
			{
				write();
			}
		}
	}
}
