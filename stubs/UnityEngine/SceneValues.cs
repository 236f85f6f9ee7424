// Stand-in only (no Unity counterpart): what a scene or prefab would give a component the engine creates, since none exist here.
// Null serialized strings, lists, arrays and [Serializable] classes are created empty; a GameObject or component field gets a
// new child object carrying that component (a field named *prefab* gets an object outside the scene); then Data/<Type>.json is applied.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	internal static class SceneValues
	{
		// Types being given values, outermost first: no new object is made of a type already being built.
		private static readonly List<Type> s_chain = new List<Type>();
		private static readonly Dictionary<Type, JObject> s_data = new Dictionary<Type, JObject>();
		private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
		private static readonly Assembly s_engineAssembly = typeof(Object).Assembly;
		// The scenes' scripts nest up to five deep (MainLobby > UserDisplayWidget > UserDisplay > AsyncAvatarImage...);
		// the type chain already stops recursion, this only bounds it.
		private const int MaxImplicitDepth = 8;
		private const int MaxExplicitDepth = 12;

		internal static void give(Object target)
		{
			Type type = target.GetType();
			Component component = target as Component;
			GameObject owner = component == null ? null : component.gameObject;
			s_chain.Add(type);
			try
			{
				if (type.Assembly != s_engineAssembly)
				{
					fill(target, type, owner, 0);
				}
				JObject data = dataFor(type);
				if (data != null)
				{
					try
					{
						Serializer.readObject(data, target, type, new Serializer.Context { owner = owner }, 0);
					}
					catch (Exception e)
					{
						Debug.LogError("Data/" + type.Name + ".json: " + e.Message);
					}
				}
			}
			finally
			{
				s_chain.RemoveAt(s_chain.Count - 1);
			}
		}

		private static JObject dataFor(Type type)
		{
			JObject data;
			if (!s_data.TryGetValue(type, out data))
			{
				string path = Path.Combine(AppContext.BaseDirectory, "Data", type.Name + ".json");
				if (File.Exists(path))
				{
					try
					{
						data = Serializer.parse(File.ReadAllText(path));
					}
					catch (ArgumentException e)
					{
						Debug.LogError("Data/" + type.Name + ".json: " + e.Message);
					}
				}
				s_data[type] = data;
			}
			return data;
		}

		private static void fill(object target, Type type, GameObject owner, int depth)
		{
			foreach (FieldInfo field in Serializer.fields(type, false))
			{
				if (field.DeclaringType.Assembly == s_engineAssembly)
				{
					continue;
				}
				Type fieldType = field.FieldType;
				object value = field.GetValue(target);
				if (value != null && !(value is Object))
				{
					if (Serializer.isSerializableClass(fieldType) && !fieldType.IsValueType && depth < 10 && !s_chain.Contains(fieldType))
					{
						s_chain.Add(fieldType);
						fill(value, fieldType, owner, depth + 1);
						s_chain.RemoveAt(s_chain.Count - 1);
					}
					continue;
				}
				if (value != null && !Object.isNull((Object)value))
				{
					continue;
				}
				if (fieldType == typeof(string))
				{
					value = "";
				}
				else if (fieldType.IsArray)
				{
					value = Array.CreateInstance(fieldType.GetElementType(), 0);
				}
				else if (Serializer.isList(fieldType))
				{
					value = Activator.CreateInstance(fieldType);
				}
				else if (typeof(Object).IsAssignableFrom(fieldType))
				{
					value = objectFor(field, owner);
				}
				else if (Serializer.isSerializableClass(fieldType) && !fieldType.IsValueType && depth < 10 && !s_chain.Contains(fieldType))
				{
					value = Serializer.createDefault(fieldType);
					s_chain.Add(fieldType);
					fill(value, fieldType, owner, depth + 1);
					s_chain.RemoveAt(s_chain.Count - 1);
				}
				else
				{
					continue;
				}
				if (value != null)
				{
					field.SetValue(target, value);
				}
			}
		}

		private static Object objectFor(FieldInfo field, GameObject owner)
		{
			Type type = field.FieldType;
			bool isGameObject = type == typeof(GameObject);
			if (!isGameObject && !canAdd(type))
			{
				return null;
			}
			// A game script on this object or above it is the one the prefab would point at.
			if (!isGameObject && type.Assembly != s_engineAssembly)
			{
				Component found = above(owner, type);
				if (found != null)
				{
					return found;
				}
			}
			// A singleton stands for itself: the scene would point at the one instance, never a second one.
			Object single;
			if (singleton(type, out single))
			{
				return single;
			}
			if (componentDepth() >= MaxImplicitDepth || s_chain.Contains(type))
			{
				return null;
			}
			GameObject go = newObject(field.Name, field.Name, owner);
			if (isGameObject)
			{
				return go;
			}
			return typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
		}

		private static Component above(GameObject owner, Type type)
		{
			for (GameObject near = owner; near != null; near = near.transform.parent == null ? null : near.transform.parent.gameObject)
			{
				Component found = near.findComponent(type);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		private static int componentDepth()
		{
			int count = 0;
			foreach (Type t in s_chain)
			{
				if (typeof(Object).IsAssignableFrom(t))
				{
					count++;
				}
			}
			return count;
		}

		private static bool canAdd(Type type)
		{
			return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface
				&& type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour);
		}

		private static bool singleton(Type type, out Object instance)
		{
			instance = null;
			const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			foreach (string name in new[] { "instance", "_instance", "Instance" })
			{
				FieldInfo field = type.GetField(name, flags);
				if (field != null && type.IsAssignableFrom(field.FieldType))
				{
					instance = field.GetValue(null) as Object;
					return true;
				}
				PropertyInfo property = type.GetProperty(name, flags);
				if (property != null && type.IsAssignableFrom(property.PropertyType) && property.GetIndexParameters().Length == 0 && property.GetGetMethod(true) != null)
				{
					instance = property.GetValue(null) as Object;
					return true;
				}
			}
			return false;
		}

		// A prefab field gets an object outside every scene; any other a child of the owner (outside the scene if the owner is).
		private static GameObject newObject(string name, string fieldName, GameObject owner)
		{
			bool prefab = fieldName != null && fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
			if (prefab || owner == null)
			{
				return new GameObject(name, null, prefab || owner == null && s_chain.Count > 0 && typeof(ScriptableObject).IsAssignableFrom(s_chain[0]));
			}
			return new GameObject(name, owner.transform, false);
		}

		// An engine-object field given in data as {"name":"...","components":["Type",...]} (both optional): a new object,
		// or the one the field already holds, carrying those components and the field's own type, hidden if "active" is false;
		// other keys set that component's fields.
		internal static Object createNamed(JObject json, Type type, Object current, string fieldName, GameObject owner)
		{
			if (s_chain.Count >= MaxExplicitDepth)
			{
				return current;
			}
			// {"find":"Type"}: the component of that type on this object or above it, as an inspector join points at the prefab's own script.
			JToken find = json["find"];
			if (find != null)
			{
				return above(owner, findType((string)find));
			}
			JToken nameToken = json["name"];
			string name = nameToken != null && nameToken.Type == JTokenType.String ? (string)nameToken : null;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = current is Component ? ((Component)current).gameObject : current as GameObject;
				if (Object.isNull(go))
				{
					go = newObject(name ?? fieldName, fieldName, owner);
				}
				else if (name != null)
				{
					go.name = name;
				}
				JArray components = json["components"] as JArray;
				if (components != null)
				{
					foreach (JToken typeName in components)
					{
						Type componentType = findType((string)typeName);
						if (componentType == null || !canAdd(componentType))
						{
							Debug.LogError("Data: no component type named " + typeName);
						}
						else if (go.findComponent(componentType) == null)
						{
							go.AddComponent(componentType);
						}
					}
				}
				// "active": false is an object the prefab holds hidden until the game shows it.
				JToken active = json["active"];
				if (active != null && active.Type == JTokenType.Boolean)
				{
					go.SetActive((bool)active);
				}
				if (type == typeof(GameObject))
				{
					// Other keys likewise set the fields of the game scripts it carries (a team card's team).
					foreach (Component carried in go.m_components.ToArray())
					{
						if (carried.GetType().Assembly != s_engineAssembly)
						{
							Serializer.readObject(json, carried, carried.GetType(), new Serializer.Context { owner = go }, 0);
						}
					}
					return go;
				}
				Component found = go.findComponent(type);
				if (found == null && canAdd(type))
				{
					found = go.AddComponent(type);
				}
				// "enabled": false is a component the prefab holds switched off until the game turns it on.
				JToken enabled = json["enabled"];
				if (found is Behaviour && enabled != null && enabled.Type == JTokenType.Boolean)
				{
					((Behaviour)found).enabled = (bool)enabled;
				}
				if (found != null)
				{
					// The prefab instance's own values (a stamp slot's rank, a reward row's type): any other key naming a field.
					Serializer.readObject(json, found, found.GetType(), new Serializer.Context { owner = go }, 0);
				}
				return found;
			}
			Object asset = Object.isNull(current) ? null : current;
			if (asset == null && typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
			{
				asset = ScriptableObject.CreateInstance(type);
				give(asset);
			}
			if (asset == null)
			{
				asset = createBlank(type);
			}
			if (asset != null)
			{
				if (name != null)
				{
					asset.name = name;
				}
				if (asset is ScriptableObject)
				{
					Serializer.readObject(json, asset, asset.GetType(), new Serializer.Context { owner = owner }, 0);
				}
			}
			return asset;
		}

		// A blank engine asset (Material, Sprite, Texture2D, AudioClip...) made with whatever constructor it has.
		internal static Object createBlank(Type type)
		{
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type))
			{
				return null;
			}
			ConstructorInfo plain = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (plain != null)
			{
				return (Object)plain.Invoke(null);
			}
			ConstructorInfo sized = type.GetConstructor(new[] { typeof(int), typeof(int) });
			return sized == null ? null : (Object)sized.Invoke(new object[] { 2, 2 });
		}

		internal static Type findType(string name)
		{
			Type found;
			if (s_types.TryGetValue(name, out found))
			{
				return found;
			}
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
					if (type != null && (type.FullName == name || type.Name == name) && typeof(Component).IsAssignableFrom(type))
					{
						found = type;
						break;
					}
				}
				if (found != null)
				{
					break;
				}
			}
			s_types[name] = found;
			return found;
		}
	}
}
