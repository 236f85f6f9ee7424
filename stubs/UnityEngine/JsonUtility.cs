// Stand-in for UnityEngine.JsonUtility and ISerializationCallbackReceiver: Unity's field rules on Newtonsoft.Json; the same field walk copies components for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Serialization;

namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	public static class JsonUtility
	{
		public static string ToJson(object obj)
		{
			return ToJson(obj, false);
		}

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null || (obj is Object && Object.isNull((Object)obj)))
			{
				return "";
			}
			JObject json = Serializer.writeObject(obj, obj.GetType(), new Serializer.Context(), 0);
			if (!prettyPrint)
			{
				return json.ToString(Formatting.None);
			}
			StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
			JsonTextWriter writer = new JsonTextWriter(text) { Formatting = Formatting.Indented, Indentation = 4 };
			json.WriteTo(writer);
			writer.Flush();
			return text.ToString();
		}

		public static T FromJson<T>(string json)
		{
			return (T)FromJson(json, typeof(T));
		}

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			}
			JObject parsed = Serializer.parse(json);
			object result = Serializer.createDefault(type);
			Serializer.readObject(parsed, result, type, new Serializer.Context(), 0);
			return result;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json))
			{
				return;
			}
			if (objectToOverwrite == null)
			{
				throw new ArgumentNullException("objectToOverwrite");
			}
			Serializer.overwrite(Serializer.parse(json), objectToOverwrite);
		}
	}

	// Which fields count and how each value is written and read, as Unity's serializer does it.
	// An engine object is written as {"instanceID":n}. In data files an engine-object field may instead hold
	// {"name":"...","components":["TypeName",...]} (or {}): a new object, or {"find":"TypeName"}: that script on the owner
	// or above it; see SceneValues.createNamed.
	internal static class Serializer
	{
		internal sealed class Context
		{
			// Instantiate: the stand-in engine types copy all their data fields too.
			internal bool clone;
			// Instantiate: instance ids of the original hierarchy mapped to their copies.
			internal Dictionary<int, Object> remap;
			// Where new objects named in data go.
			internal GameObject owner;
		}

		private const int MaxDepth = 10;
		private static readonly Assembly s_engineAssembly = typeof(Object).Assembly;
		private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
		private static readonly Dictionary<Type, FieldInfo[]> s_cloneFields = new Dictionary<Type, FieldInfo[]>();

		internal static JObject parse(string json)
		{
			JToken token;
			try
			{
				JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
				token = JToken.ReadFrom(reader);
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message);
			}
			JObject result = token as JObject;
			if (result == null)
			{
				throw new ArgumentException("JSON must represent an object type.");
			}
			return result;
		}

		internal static void overwrite(JObject json, object target)
		{
			Component component = target as Component;
			Context context = new Context { owner = component == null ? null : component.gameObject };
			readObject(json, target, target.GetType(), context, 0);
		}

		internal static FieldInfo[] fields(Type type, bool clone)
		{
			Dictionary<Type, FieldInfo[]> cache = clone ? s_cloneFields : s_fields;
			FieldInfo[] result;
			lock (cache)
			{
				if (cache.TryGetValue(type, out result))
				{
					return result;
				}
			}
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && !isCoreEngineType(t); t = t.BaseType)
			{
				chain.Insert(0, t);
			}
			List<FieldInfo> list = new List<FieldInfo>();
			foreach (Type t in chain)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (isSerialized(field, clone))
					{
						list.Add(field);
					}
				}
			}
			result = list.ToArray();
			lock (cache)
			{
				cache[type] = result;
			}
			return result;
		}

		private static bool isCoreEngineType(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(ScriptableObject) || t == typeof(GameObject) || typeof(Transform).IsAssignableFrom(t);
		}

		private static bool isSerialized(FieldInfo field, bool clone)
		{
			if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
			{
				return false;
			}
			bool engineDeclared = field.DeclaringType.Assembly == s_engineAssembly;
			if (!(clone && engineDeclared) && !field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
			{
				return false;
			}
			return canHold(field.FieldType);
		}

		internal static bool isList(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		internal static Type elementType(Type t)
		{
			return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
		}

		private static bool canHold(Type t)
		{
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && canHoldElement(t.GetElementType());
			}
			if (isList(t))
			{
				return canHoldElement(t.GetGenericArguments()[0]);
			}
			return isPlain(t) || typeof(Object).IsAssignableFrom(t) || isSerializableClass(t);
		}

		private static bool canHoldElement(Type t)
		{
			return !t.IsArray && !isList(t) && canHold(t);
		}

		private static bool isPlain(Type t)
		{
			return (t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr)) || t.IsEnum || t == typeof(string);
		}

		internal static bool isSerializableClass(Type t)
		{
#pragma warning disable SYSLIB0050
			return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsInterface && !t.IsPrimitive && !t.IsEnum
				&& !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t) && t != typeof(string)
				&& (t.Namespace == null || !t.Namespace.StartsWith("System", StringComparison.Ordinal));
#pragma warning restore SYSLIB0050
		}

		// A parameterless constructor runs if there is one; otherwise no constructor or initializer runs.
		internal static object createDefault(Type type)
		{
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (constructor != null)
			{
				return constructor.Invoke(null);
			}
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			return RuntimeHelpers.GetUninitializedObject(type);
		}

		internal static JObject writeObject(object obj, Type type, Context context, int depth)
		{
			ISerializationCallbackReceiver receiver = obj as ISerializationCallbackReceiver;
			if (receiver != null)
			{
				receiver.OnBeforeSerialize();
			}
			JObject json = new JObject();
			foreach (FieldInfo field in fields(type, context.clone))
			{
				JToken value = writeValue(field.GetValue(obj), field.FieldType, context, depth);
				if (value != null)
				{
					json[field.Name] = value;
				}
			}
			return json;
		}

		private static JToken writeValue(object value, Type type, Context context, int depth)
		{
			if (type == typeof(string))
			{
				return new JValue((string)value ?? "");
			}
			if (type.IsEnum)
			{
				return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			if (type == typeof(float))
			{
				return new JValue((float)value);
			}
			if (type == typeof(double))
			{
				return new JValue((double)value);
			}
			if (type == typeof(bool))
			{
				return new JValue((bool)value);
			}
			if (type == typeof(ulong))
			{
				return new JValue((ulong)value);
			}
			if (type == typeof(char))
			{
				return new JValue((long)(char)value);
			}
			if (type.IsPrimitive)
			{
				return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				Object reference = value as Object;
				return new JObject(new JProperty("instanceID", Object.isNull(reference) ? 0 : reference.m_id));
			}
			if (type.IsArray || isList(type))
			{
				JArray array = new JArray();
				IList list = value as IList;
				if (list != null)
				{
					Type element = elementType(type);
					foreach (object item in list)
					{
						JToken written = writeValue(item, element, context, depth);
						if (written != null)
						{
							array.Add(written);
						}
					}
				}
				return array;
			}
			if (depth >= MaxDepth)
			{
				return null;
			}
			return writeObject(value ?? createDefault(type), type, context, depth + 1);
		}

		internal static void readObject(JObject json, object target, Type type, Context context, int depth)
		{
			foreach (FieldInfo field in fields(type, context.clone))
			{
				JToken token = find(json, field);
				if (token == null)
				{
					continue;
				}
				object value;
				if (tryRead(token, field.FieldType, field.GetValue(target), field.Name, context, depth, out value))
				{
					field.SetValue(target, value);
				}
			}
			ISerializationCallbackReceiver receiver = target as ISerializationCallbackReceiver;
			if (receiver != null)
			{
				receiver.OnAfterDeserialize();
			}
		}

		private static JToken find(JObject json, FieldInfo field)
		{
			JToken token;
			if (json.TryGetValue(field.Name, out token))
			{
				return token;
			}
			foreach (FormerlySerializedAsAttribute former in field.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false))
			{
				if (json.TryGetValue(former.oldName, out token))
				{
					return token;
				}
			}
			return null;
		}

		private static bool tryRead(JToken token, Type type, object current, string fieldName, Context context, int depth, out object value)
		{
			value = null;
			JValue plain = token as JValue;
			try
			{
				if (type == typeof(string))
				{
					if (plain == null || plain.Type == JTokenType.Null)
					{
						return false;
					}
					value = Convert.ToString(plain.Value, CultureInfo.InvariantCulture);
					return true;
				}
				if (type.IsEnum)
				{
					if (plain == null)
					{
						return false;
					}
					value = plain.Type == JTokenType.String ? Enum.Parse(type, (string)plain.Value, true) : Enum.ToObject(type, Convert.ToInt64(plain.Value, CultureInfo.InvariantCulture));
					return true;
				}
				if (type.IsPrimitive)
				{
					if (plain == null || plain.Type == JTokenType.Null)
					{
						return false;
					}
					value = Convert.ChangeType(plain.Value, type, CultureInfo.InvariantCulture);
					return true;
				}
				if (typeof(Object).IsAssignableFrom(type))
				{
					return readReference(token, type, current as Object, fieldName, context, out value);
				}
				if (type.IsArray || isList(type))
				{
					JArray array = token as JArray;
					if (array == null)
					{
						return false;
					}
					Type element = elementType(type);
					IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
					foreach (JToken item in array)
					{
						object read;
						if (!tryRead(item, element, null, fieldName, context, depth, out read))
						{
							read = element.IsValueType ? Activator.CreateInstance(element) : (isSerializableClass(element) ? createDefault(element) : null);
						}
						items.Add(read);
					}
					if (type.IsArray)
					{
						Array result = Array.CreateInstance(element, items.Count);
						items.CopyTo(result, 0);
						value = result;
					}
					else
					{
						value = items;
					}
					return true;
				}
				JObject nested = token as JObject;
				if (nested == null || depth >= MaxDepth)
				{
					return false;
				}
				value = current ?? createDefault(type);
				readObject(nested, value, type, context, depth + 1);
				return true;
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
			{
				return false;
			}
		}

		private static bool readReference(JToken token, Type type, Object current, string fieldName, Context context, out object value)
		{
			value = null;
			if (token.Type == JTokenType.Null)
			{
				return true;
			}
			JObject json = token as JObject;
			if (json == null)
			{
				return false;
			}
			JToken id;
			if (json.TryGetValue("instanceID", out id))
			{
				int instanceId = (int)id;
				Object found = null;
				// Unity's Instantiate remaps references natively, but here the remap table does
				// it. During a clone, an id from the copied hierarchy resolves to its copy, so
				// inner references point into the new objects. Other ids, and every id outside
				// cloning, look up the live object, and 0 stays null.
				if (instanceId != 0 && (context.remap == null || !context.remap.TryGetValue(instanceId, out found)))
				{
					found = Object.findById(instanceId);
				}
				value = found != null && type.IsInstanceOfType(found) ? found : null;
				return true;
			}
			value = SceneValues.createNamed(json, type, current, fieldName, context.owner);
			return true;
		}
	}
}
