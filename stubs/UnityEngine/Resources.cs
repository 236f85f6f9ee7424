// Stand-in for UnityEngine.Resources: no asset exists, so a load gives a blank placeholder of the asked type named after the path (a GameObject for prefabs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, typeof(GameObject));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			Object asset;
			if (!s_loaded.TryGetValue(key, out asset) || asset == null)
			{
				string assetName = path.Substring(path.LastIndexOf('/') + 1);
				asset = Placeholders.create(systemTypeInstance, assetName);
				GameObject go = asset as GameObject;
				// The plosion prefabs are particle effects: a ParticleSystem with its renderer.
				if (go != null && path.StartsWith("Plosions/", StringComparison.Ordinal))
				{
					go.AddComponent<ParticleSystem>();
					go.AddComponent<ParticleSystemRenderer>();
				}
				s_loaded[key] = asset;
			}
			return asset;
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(GameObject));
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest();
			request.m_complete = () => { request.m_asset = Load(path, type); };
			EngineLoop.addOperation(request);
			return request;
		}

		internal static void clear()
		{
			s_loaded.Clear();
		}
	}

	// Blank assets of a given type: a GameObject outside every scene, a ScriptableObject with its scene values, or a plain engine object.
	internal static class Placeholders
	{
		internal static Object create(Type type, string assetName)
		{
			if (type == typeof(GameObject) || type == typeof(Object))
			{
				GameObject go = new GameObject(assetName, null, true);
				go.m_placeholder = true;
				return go;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(assetName, null, true);
				go.m_placeholder = true;
				return go.AddComponent(type);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				ScriptableObject asset = ScriptableObject.CreateInstance(type);
				asset.name = assetName;
				SceneValues.give(asset);
				return asset;
			}
			if (type == typeof(Texture2D) || type == typeof(Texture))
			{
				return new Texture2D(2, 2) { name = assetName };
			}
			Object blank = SceneValues.createBlank(type);
			if (blank != null)
			{
				blank.name = assetName;
			}
			return blank;
		}
	}
}
