// Stand-in for UnityEngine.AssetBundle: a bundle file that exists opens; LoadAsset gives a blank placeholder of the kind its name says.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		private readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>();

		private AssetBundle(string path)
		{
			name = Path.GetFileName(path);
		}

		// A missing file completes with a null assetBundle.
		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundleCreateRequest request = new AssetBundleCreateRequest();
			request.m_complete = () =>
			{
				if (File.Exists(path))
				{
					request.m_assetBundle = new AssetBundle(path);
				}
				else
				{
					Debug.LogError("Unable to open archive file: " + path);
				}
			};
			EngineLoop.addOperation(request);
			return request;
		}

		// "X.prefab" is a GameObject, "X.png" a Texture2D; any other name is the ScriptableObject type it is named after
		// ("LocationUIContext.asset"), or whose name starts with it less its number ("Avatar12" is an AvatarGroup).
		public Object LoadAsset(string name)
		{
			Object asset;
			if (m_assets.TryGetValue(name, out asset))
			{
				return asset;
			}
			string extension = Path.GetExtension(name).ToLowerInvariant();
			string baseName = Path.GetFileNameWithoutExtension(name);
			Type type = null;
			if (extension == ".prefab")
			{
				type = typeof(GameObject);
			}
			else if (extension == ".png" || extension == ".jpg" || extension == ".jpeg")
			{
				type = typeof(Texture2D);
			}
			else
			{
				type = findAssetType(baseName);
			}
			asset = type == null ? null : Placeholders.create(type, baseName);
			m_assets[name] = asset;
			return asset;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object asset in m_assets.Values)
				{
					EngineLoop.destroyNow(asset);
				}
			}
			m_assets.Clear();
			EngineLoop.destroyNow(this);
		}

		private static Type findAssetType(string baseName)
		{
			string stem = baseName.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
			Type prefixMatch = null;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type type in types)
				{
					if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
					{
						continue;
					}
					if (type.Name == baseName)
					{
						return type;
					}
					if (prefixMatch == null && stem.Length > 0 && type.Name.StartsWith(stem, StringComparison.Ordinal))
					{
						prefixMatch = type;
					}
				}
			}
			return prefixMatch;
		}
	}
}
