// Stand-in for UnityEngine.Object: name, instance id, fake null after Destroy (end of frame), Instantiate, DontDestroyOnLoad, FindObjectOfType.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		private static int s_lastId;
		private static readonly Dictionary<int, WeakReference<Object>> s_byId = new Dictionary<int, WeakReference<Object>>();

		internal int m_id;
		internal bool m_destroyed;
		internal bool m_destroyQueued;
		private string m_name = "";

		public Object()
		{
			assignNewId();
		}

		internal void assignNewId()
		{
			m_id = Interlocked.Increment(ref s_lastId);
			m_destroyed = false;
			m_destroyQueued = false;
			lock (s_byId)
			{
				s_byId[m_id] = new WeakReference<Object>(this);
			}
		}

		public string name
		{
			get { return getName(); }
			set { setName(value); }
		}

		internal virtual string getName() { return m_name; }
		internal virtual void setName(string value) { m_name = value ?? ""; }

		public int GetInstanceID()
		{
			return m_id;
		}

		internal static Object findById(int id)
		{
			lock (s_byId)
			{
				WeakReference<Object> reference;
				Object found;
				if (s_byId.TryGetValue(id, out reference) && reference.TryGetTarget(out found) && !found.m_destroyed)
				{
					return found;
				}
			}
			return null;
		}

		// Drops the ids of objects that were collected without being destroyed.
		internal static void forgetCollected()
		{
			lock (s_byId)
			{
				List<int> gone = new List<int>();
				foreach (KeyValuePair<int, WeakReference<Object>> entry in s_byId)
				{
					Object target;
					if (!entry.Value.TryGetTarget(out target))
					{
						gone.Add(entry.Key);
					}
				}
				foreach (int id in gone)
				{
					s_byId.Remove(id);
				}
			}
		}

		internal static void forgetId(int id)
		{
			lock (s_byId)
			{
				s_byId.Remove(id);
			}
		}

		internal static bool isNull(Object o)
		{
			return ReferenceEquals(o, null) || o.m_destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = isNull(x);
			bool yNull = isNull(y);
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !isNull(exists);
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (ReferenceEquals(o, null) && other != null)
			{
				return false;
			}
			return this == o;
		}

		public override int GetHashCode()
		{
			return m_id;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// Destroy takes effect at the end of the current frame; the object stays usable until then.
		public static void Destroy(Object obj)
		{
			if (isNull(obj) || obj.m_destroyQueued)
			{
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			obj.m_destroyQueued = true;
			EngineLoop.queueDestroy(obj);
		}

		public static Object Instantiate(Object original)
		{
			return EngineLoop.instantiate(original, null);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return EngineLoop.instantiate(original, parent);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)EngineLoop.instantiate(original, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)EngineLoop.instantiate(original, parent);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			Component component = target as Component;
			if (component != null)
			{
				go = component.gameObject;
			}
			// Unity accepts only a root GameObject, or a component on one, and logs a warning for
			// a child; this stub instead moves the child's whole root hierarchy into the
			// DontDestroyOnLoad scene.
			if (go != null)
			{
				go.transform.root.gameObject.m_scene = EngineLoop.dontDestroyOnLoadScene;
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = findActive(type);
			return found.Count == 0 ? null : found[0];
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> result = new List<T>();
			foreach (Object o in findActive(typeof(T)))
			{
				result.Add((T)o);
			}
			return result.ToArray();
		}

		// Objects in the loaded scenes whose GameObject is active.
		private static List<Object> findActive(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (Object o in EngineLoop.liveObjects())
			{
				GameObject go = o is Component ? ((Component)o).gameObject : o as GameObject;
				if (type.IsInstanceOfType(o) && go != null && go.activeInHierarchy)
				{
					found.Add(o);
				}
			}
			return found;
		}
	}
}
