// Stand-in for UnityEngine.GameObject: active state, components (GetComponent adds what the missing prefab would have carried), transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true;
		internal bool m_activeCached;
		// An asset (prefab, loaded placeholder) is outside every scene: its components get no messages.
		internal bool m_isAsset;
		// A placeholder loaded from Resources or a bundle carries only what the loader gave it and the game's own scripts.
		internal bool m_placeholder;
		internal SceneData m_scene;
		private string m_objectName;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, null, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, null, false)
		{
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		internal GameObject(string name, Transform parent, bool asset)
		{
			m_objectName = name ?? "";
			m_transform = new RectTransform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			m_isAsset = asset || (parent != null && parent.gameObject.m_isAsset);
			if (parent != null)
			{
				m_transform.attach(parent, -1);
			}
			else if (!m_isAsset)
			{
				m_scene = EngineLoop.activeSceneData;
			}
			m_activeCached = !m_isAsset && activeInHierarchy;
			if (!m_isAsset)
			{
				EngineLoop.registerGameObject(this);
			}
		}

		internal override string getName() { return m_objectName; }
		internal override void setName(string value) { m_objectName = value ?? ""; }

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = m_transform.m_parent;
				return m_activeSelf && (parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
			{
				return;
			}
			m_activeSelf = value;
			EngineLoop.refreshActive(this);
		}

		public T GetComponent<T>()
		{
			Component found = findComponent(typeof(T)) ?? autoAdd(typeof(T));
			return found == null ? default(T) : (T)(object)found;
		}

		public Component GetComponent(Type type)
		{
			return findComponent(type) ?? autoAdd(type);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return EngineLoop.addComponent(this, componentType);
		}

		internal Component findComponent(Type type)
		{
			foreach (Component component in m_components)
			{
				if (type.IsInstanceOfType(component))
				{
					return component;
				}
			}
			return null;
		}

		// Unity answers null for a missing component; here the prefab that would have carried it is missing,
		// so the component is added, except on loaded placeholders, which carry no engine parts they were not given.
		private Component autoAdd(Type type)
		{
			if (m_destroyed || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface
				|| type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour))
			{
				return null;
			}
			if (m_placeholder && type.Assembly == typeof(Object).Assembly)
			{
				return null;
			}
			return AddComponent(type);
		}
	}
}
